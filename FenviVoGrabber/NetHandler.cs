/*
 * Wraps a UDP comm handler for the presence server. Net and error events from the handler are
 * relayed, one at a time for each kind, to the two delegates given at construction. Outgoing
 * messages are serialized and sent to the last endpoint of the configured array. Init recreates
 * the handler, and UnInit, also run by the finalizer, releases it, after which sends return false.
 */
using System.Net;

using FenviVo.Generic;
using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class NetHandler
	{
		private CommHandler _presenceServerHandler = null;
		/// <summary>
		/// Only the last element is used for sending; GrabControl swaps the array through
		/// PresenceServerIP when the server goes absent.
		/// </summary>
		private IPEndPoint[] _presenceServerIP = null;
		private event NetEventHandler _netEventHandler = null;
		private event ErrorEventHandler _errorEventHandler = null;
		// for thread safety
		private object _netEventLock = null;
		private object _errorEventLock = null;
		
		public NetHandler(IPEndPoint[] serverIP, NetEventHandler netEventHandler, ErrorEventHandler errorEventhandler)
		{
			_netEventLock = new object();
			_errorEventLock = new object();
			
			_netEventHandler = netEventHandler;
			_errorEventHandler = errorEventhandler;
			_presenceServerIP = serverIP;
		}
		
		/// <summary>
		/// Releases the comm handler even when UnInit was never called explicitly.
		/// </summary>
		~NetHandler()
		{
			UnInit();
		}
		
		/// errorEventLock, NotifyErrorEventListeners
		private void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			// Each kind has its own lock, so an error event can be delivered while a net event is
			// still being handled.
			lock(_errorEventLock)
			{
				NotifyErrorEventListeners(e);
			}
		}
		/// netEventLock, NotifyNetEventListeners
		private void OnNetEvent(object sender, NetEventArgs e)
		{
			lock(_netEventLock)
			{
				NotifyNetEventListeners(e);
			}
		}
		protected void NotifyNetEventListeners(NetEventArgs e)
		{
			if(_netEventHandler != null)
			{
				_netEventHandler(this, e);
			}
		}
		protected void NotifyErrorEventListeners(ErrorEventArgs e)
		{
			if(_errorEventHandler != null)
			{
				_errorEventHandler(this, e);
			}
		}
		
		public bool Init()
		{
			// Any previous handler is released first, so calling Init twice leaves one handler
			// subscribed.
			UnInit();
			return CreatePresenceServerHandler();
		}
		public bool UnInit()
		{
			return DestroyPresenceServerHandler();
		}
		public bool CreatePresenceServerHandler()
		{
			_presenceServerHandler = new UdpCommHandler(5555);
			_presenceServerHandler.NetEventHandler += new NetEventHandler(this.OnNetEvent);
			_presenceServerHandler.ErrorEventHandler += new ErrorEventHandler(this.OnErrorEvent);
			return _presenceServerHandler.Init();
		}
		
		public bool DestroyPresenceServerHandler()
		{
			if(_presenceServerHandler != null)
			{
				_presenceServerHandler.UnInit();
				_presenceServerHandler = null;
			}
			return true;
		}
		public bool SendMessageToPresenceServer(NetMessage msg)
		{
			bool bResult = false;
			if(_presenceServerHandler != null)
			{
				// An empty endpoint array makes the index -1, and the indexing throws.
				bResult = _presenceServerHandler.SendTo(msg.Serialize(), _presenceServerIP[_presenceServerIP.Length-1]);
			}
			return bResult;
		}
		#region properties
		
		public IPEndPoint[] PresenceServerIP
		{
			get { return _presenceServerIP; }
			set { _presenceServerIP = value; }
		}
		#endregion
	}
}
