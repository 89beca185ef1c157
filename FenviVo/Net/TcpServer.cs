/*
 * Accepts TCP connections and keeps one TcpCommHandler per connected client in a synchronized
 * table keyed by IP2Hash of the client's endpoint. Init starts listening, then a dispatcher thread
 * and a listener thread. The listener accepts sockets, wraps each in a handler that gets the
 * server's current error and network subscribers, and stores it. A ManualResetEvent pauses
 * accepting once MaxConnections is reached, and RemoveFromList, called by handlers as their
 * connections end, sets it again. UnInit stops every handler first, then the listening socket,
 * then both threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;
using FenviVo.Threading;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Net {
	
	/// <summary> Socket encapsulation class. </summary>
	/// <remarks> Contains and abstracts socket functionality.
	///  </remarks>
	public class TcpListenerEx : TcpListener {
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes socket.
		///  </remarks>
		public TcpListenerEx(IPEndPoint localEP) : base(localEP) {}
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes socket.
		///  </remarks>
		public TcpListenerEx(IPAddress localIP, int localPort) : base(localIP, localPort) {}
		
		//
		/// <summary> Gets socket handle. </summary>
		public Socket Socket {get {return Server;}}
	}
	
	/// <summary> TCP server class. </summary>
	/// <remarks> Accepts incoming connections and keeps a handler for each connected client.
	///  </remarks>
	public class TcpServer : ICommHandlerOwner {
		#region Protected member vars
		/// <summary> Indicates socket attached to this instance. </summary>
		/// <remarks> Indicates socket attached to this instance. null if not attached.
		///  </remarks>
		protected TcpListenerEx _socket = null;
		//
		protected Thread _thrdListener = null;
		//
		protected ThreadQueue _listenerThreadQueue = null;
		//
		protected Hashtable _commHandlerList = null;
		protected object _commHandlerAccessLock = new object();
		//
		protected int _localPort = 10000;
		#endregion
		//
		#region Private Member fields
		private NetEventHandler _eventNetEvent = null;
		private ErrorEventHandler _eventErrorEvent = null;
		private InternalEventHandler _eventInternalEvent = null;
		#endregion
		//
		#region Network events
		/// <summary> Network event handling. </summary>
		/// <remarks> Delegate call back event handler for network events.
		///  </remarks>
		public event NetEventHandler NetEventHandler {
			[MethodImpl(MethodImplOptions.Synchronized)] add {_eventNetEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {_eventNetEvent -= value;}
		}
		//
		/// <summary> Error event handling. </summary>
		/// <remarks> Delegate call back event handler for various errors.
		///  </remarks>
		public event ErrorEventHandler ErrorEventHandler {
			[MethodImpl(MethodImplOptions.Synchronized)] add {_eventErrorEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {_eventErrorEvent -= value;}
		}
		//
		/// <summary> Internal event handling. </summary>
		/// <remarks> Delegate call back event handler for internal events.
		///  </remarks>
		public event InternalEventHandler InternalEventHandler {
			[MethodImpl(MethodImplOptions.Synchronized)] add {_eventInternalEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {_eventInternalEvent -= value;}
		}
		#endregion
		//
		/// <summary> Constructor. </summary>
		public TcpServer(int localPort) {
			// Out-of-range ports fall back to 10000; for example, 70000 becomes 10000, while 0 is
			// kept as given. The accept event starts signalled, so a fresh server accepts at once.
			_localPort = (localPort >= 0 && localPort <= 65535) ? localPort : 10000;
			_commHandlerList = Hashtable.Synchronized(new Hashtable());
			_evConnectionAcceptAllowed = new ManualResetEvent(true);
		}
		//
		public bool Init() {
			// A second Init on an active server does nothing and returns true.
			if(!_isActive) {
				_reportErrors = true;
				try {
					IPAddress[] localIPArr = Dns.GetHostByName(Dns.GetHostName()).AddressList;
					// Binds to the last address the host name resolves to, not to every interface.
					_socket = new TcpListenerEx(localIPArr[localIPArr.Length-1], _localPort);
					_socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, int.MaxValue);
					_socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, int.MaxValue);
					// listening starts here, so a port in use fails Init
					_socket.Start();
					_evConnectionAcceptAllowed.Set();
					//
					_thrdDispatcher = new Thread(new ThreadStart(DispatcherThreadProc));
					_dispatcherThreadQueue = new ThreadQueue(_thrdDispatcher);
					_thrdDispatcher.Start();
					//
					_thrdListener = new Thread(new ThreadStart(ListenerThreadProc));
					_listenerThreadQueue = new ThreadQueue(_thrdListener);
					_thrdListener.Start();
					//
					while(!_thrdDispatcher.IsAlive || !_thrdListener.IsAlive) {
						Thread.Sleep(1);
					}
					_isActive = true;
					//
				} catch(Exception e) {
					Logger.WriteLog(e.Message, Logger.LL_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
					// the dispatcher may not run yet: the listeners are told here
					NotifyErrorEventListeners(new ErrorEventArgs(ErrorEventArgs.eType.tTcpSocketError, e.Message));
				}
			}
			return _isActive;
		}
		
		/// <summary> Stops the server. </summary>
		/// <remarks> Uninitializes all client handlers and stops the listener.
		///  </remarks>
		public bool UnInit() {
			bool bRetVal = false;
			// Cleared first, so the exceptions caused by closing the listener and the clients are
			// not logged or dispatched as errors.
			_reportErrors = false;
			//
			try {
				lock(_commHandlerAccessLock) {
					foreach(CommHandler commHandler_ in _commHandlerList.Values) {
						// don't go through the owner in order to avoid the deadlock
						commHandler_.Owner = null;
						commHandler_.UnInit();
					}
					_commHandlerList.Clear();
				}
				//
				if(_socket != null) {
					// Stopping the listener makes the blocking AcceptSocket throw. Since _socket
					// is then null, both loops of ListenerThreadProc end.
					_socket.Stop();
					_socket = null;
				}
				//
				_evConnectionAcceptAllowed.Set();
				//
				if(_thrdListener != null && _thrdListener.IsAlive) {
					_listenerThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_QUIT));
					// The listener ends through the null _socket rather than through this queued
					// message; Join waits for that.
					_thrdListener.Join();
					_thrdListener = null;
				}
				//
				if(_thrdDispatcher != null && _thrdDispatcher.IsAlive) {
					_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_QUIT));
					_thrdDispatcher.Join();
					_thrdDispatcher = null;
				}
				bRetVal = true;
			} catch(Exception e) {
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			// Set on both success and failure, so a later Init starts again from scratch.
			_isActive = false;
			return bRetVal;
		}
		
		//
		#region ICommHandlerOwner methods
		protected void DispatchEvent(ErrorEventArgs e) {
			// Queued so that error subscribers run on the dispatcher thread instead of on the
			// listener thread.
			_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_DISPATCH_ERROR_EVENT, e));
		}
		
		//
		public void RemoveFromList(CommHandler commHandler) {
			if(commHandler != null) 
				lock(_commHandlerAccessLock) {
					IPEndPoint ep_ = commHandler.RemoteEP;
					// Keyed by the handler's Hash, which the listener set to IP2Hash of its remote
					// endpoint.
					_commHandlerList.Remove(commHandler.Hash);
					commHandler = null;
					//
					if(_eventInternalEvent != null)
						_eventInternalEvent(this, new InternalEventArgs(InternalEventArgs.eType.tClientHandlerRemoved, ep_));
					//
					if(_maxConnections > _commHandlerList.Count)
						_evConnectionAcceptAllowed.Set();
			}
		}
		#endregion
		
		private void NotifyErrorEventListeners(ErrorEventArgs e) {
			Logger.WriteLog("received: " + e.ToString(), Logger.LL_ERROR);
			if(_eventErrorEvent != null)
				_eventErrorEvent(this, e);
		}
		#region Thread func implementation
		//
		protected void ListenerThreadProc() {
			Logger.WriteLog(ToString() + "started", Logger.LL_DBG_EXT);
			// The outer loop resumes accepting after any exception for as long as the listener
			// socket exists.
			while(_socket != null) {
				try {
					// WaitOne blocks here while the server is full.
					while(_socket != null && _evConnectionAcceptAllowed.WaitOne()) {
						Logger.WriteLog(ToString() + "listening...", Logger.LL_DBG_EXT);
						//
						TcpClientEx tcpSocketEx_ = new TcpClientEx(_socket.AcceptSocket());
						CommHandler commHandler = new TcpCommHandler(tcpSocketEx_);
						// Copies the subscribers present at accept time, so handlers added to the
						// server later do not reach clients that are already connected.
						commHandler.ErrorEventHandler += _eventErrorEvent;
						commHandler.NetEventHandler += _eventNetEvent;
						//
						commHandler.TimeToLive = _commHandlerTimeToLive;
						// The handler already holds a connected socket, so Init only starts its
						// threads and the time-to-live timer.
						if(commHandler.Init()) {
							Logger.WriteLog(ToString() + "accepted connection from " + ((IPEndPoint)tcpSocketEx_.Socket.RemoteEndPoint).ToString(), Logger.LL_DBG_EXT);
							//
							commHandler.Owner = this;
							// Replaces the time-based default Hash so that GetCommHandler and
							// RemoveFromList can find the handler by endpoint.
							commHandler.Hash = IP2Hash(commHandler.RemoteEP);
							lock(_commHandlerAccessLock) {
								// Add throws if a handler with the same key is already stored; the
								// catch below then handles it like any other listener error.
								_commHandlerList.Add(commHandler.Hash, commHandler);
								// Reaching the limit resets the event, so the next WaitOne blocks
								// until RemoveFromList sets it.
								if(_commHandlerList.Count >= _maxConnections)
									_evConnectionAcceptAllowed.Reset();
							}
						} else {
							Logger.WriteLog(ToString() + "failed to initialize TcpCommHandler for " + ((IPEndPoint)tcpSocketEx_.Socket.RemoteEndPoint).ToString(), Logger.LL_ERROR);
						}
					}
				} catch(Exception e) {
					if(_reportErrors) {
						Logger.WriteLog(e.Message, Logger.LL_ERROR);
						Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
						DispatchEvent(new ErrorEventArgs(ErrorEventArgs.eType.tTcpSocketError, e.Message));
					}
					_isActive = false;
				}
			}
			Logger.WriteLog(ToString() + "listener stopped", Logger.LL_DBG_EXT);
		}
		
		//
		private void DispatcherThreadProc() {
			ThreadMessage o = null;
			// Runs until Dequeue returns false; only error events are handled here.
			while(_dispatcherThreadQueue.Dequeue(out o)) {
				switch(o.ID) {
					case DispatcherThreadMessage.TM_DISPATCH_ERROR_EVENT:
						NotifyErrorEventListeners((ErrorEventArgs)((DispatcherThreadMessage)o).Event);
						break;
				}
			}
			Logger.WriteLog(ToString() + "internal dispatcher stopped", Logger.LL_DBG_EXT);
		}
		#endregion
		//
		public IPEndPoint LocalEndPoint {get {return _socket != null ? (IPEndPoint)_socket.LocalEndpoint : null;}}
		//
		protected TimeSpan _commHandlerTimeToLive = TimeSpan.MaxValue;
		protected bool _reportErrors = true;
		public TimeSpan CommHandlerTimeToLive {
			get {return _commHandlerTimeToLive;}
			set {_commHandlerTimeToLive = value;}
		}
		//
		protected int _maxConnections = 200;
		protected ManualResetEvent _evConnectionAcceptAllowed = null;
		public int MaxConnections {
			get {return _maxConnections;}
			// Zero and negative values are ignored and the current limit is kept.
			set {if(value > 0) _maxConnections = value;}
		}
		public int ConnectedClients {
			get {return _commHandlerList.Count;}
		}
		//
		public CommHandler GetCommHandler(IPEndPoint ep) {
			CommHandler commHandler_ = null;
			if(ep != null)
				lock(_commHandlerAccessLock) {
					try {
						// A Hashtable indexer returns null for a missing key, so an unknown
						// endpoint yields null.
						commHandler_ = (CommHandler)_commHandlerList[IP2Hash(ep)];
					} catch(Exception e) {
						Logger.WriteLog(e.Message, Logger.LL_ERROR);
						Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
					}
				}
			return commHandler_;
		}
		//
		protected bool _isActive = false;
		
		//
		protected Thread _thrdDispatcher = null;
		protected ThreadQueue _dispatcherThreadQueue = null;
		
		//
		public override string ToString() {
			return "<TCP server on port " + _localPort + "> ";
		}
		
		//
		public static long IP2Hash(IPEndPoint ep) {
			// Reads the first four address bytes as an Int32 in machine byte order, shifts them
			// into the upper 32 bits, and adds the port. For example, on a little-endian machine
			// the bytes 1,0,0,0 give 1, which becomes 4294967296, and port 80 makes the key
			// 4294967376.
			long rv_ = (long)BitConverter.ToInt32(ep.Address.GetAddressBytes(), 0);
			rv_ <<= 32;
			rv_ += ep.Port;
			return rv_;
		}
	}
}
