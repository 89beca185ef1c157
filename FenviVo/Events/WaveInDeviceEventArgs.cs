/*
 * Holds the given byte buffer by reference without copying it, so later writes to that buffer show
 * through Data; null leaves Data null.
 */
using System;

namespace FenviVo.Events
{
	public class WaveInDeviceEventArgs : EventArgs
	{
		private byte[] _data = null;

		public WaveInDeviceEventArgs(byte[] data)
		{
			if (data != null)
			{
				_data = data;
			}
		}

		public override string ToString()
		{
			return "WaveInDeviceEvent - " + (_data != null ? _data.Length.ToString() : "0") + " bytes";
		}

		public byte[] Data
		{
			get
			{
				return _data;
			}
		}
	}
}
