/*
 * Pairs a network payload with the remote endpoint it belongs to, for logging or handling by event
 * subscribers.
 */
using System;
using System.Net;

using FenviVo.Generic;

namespace FenviVo.Events
{
	public class NetEventArgs : EventArgs
	{
		private byte[] _data = null;
		private IPEndPoint _remoteEP = null;

		public NetEventArgs(byte[] data, IPEndPoint remoteEP)
		{

			// Allocates a separate array of the same length, so the caller's buffer is not the one
			// stored here; a null data argument throws at data.Length.
			_data = new byte[data.Length];
			Util.CopyArray(data, 0, _data, 0, _data.Length);
			_remoteEP = remoteEP;
		}

		public byte[] Data
		{
			get
			{
				return _data;
			}
		}

		public IPEndPoint RemoteEndPoint
		{
			get
			{
				return _remoteEP;
			}
		}

		public override string ToString()
		{
			return "<NetEvent> data: " + (_data != null ? _data.Length.ToString() : "0") + " bytes, remote IP: " + (_remoteEP != null ? _remoteEP.ToString() : "undefined");
		}
	}
}
