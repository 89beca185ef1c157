using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using FenviVo.Threading;
using FenviVo.Generic;
using FenviVo.Events;
using ErrorEventArgs = FenviVo.Events.ErrorEventArgs;

namespace FenviVo.Net {
	
	/// <summary> TCP client class exposing its socket. </summary>
	/// <remarks> Contains all relevant information describing a socket endpoint.
	///  </remarks>
	public class TcpClientEx : TcpClient {
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Wraps an already connected socket.
		///  </remarks>
		public TcpClientEx(Socket s) {
			Client = s;
		}
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Binds to the given local endpoint.
		///  </remarks>
		public TcpClientEx(IPEndPoint localEP) : base(localEP) {}
		
		
		/// <summary> Constructor. </summary>
		public TcpClientEx() : base() {}
		
		//
		/// <summary> Gets socket handle. </summary>
		public Socket Socket {get {return Client;}}
		
	}
	//
	/// <summary> Socket encapsulation class. </summary>
	/// <remarks> Contains and abstracts socket functionality.
	///  </remarks>
	public class TcpCommHandler : CommHandler {
		#region Fields
		private TcpClientEx _socket = null;
		#endregion
		
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes socket.
		///  </remarks>
		public TcpCommHandler(ushort localPort, IPEndPoint remoteEP) : base(localPort, remoteEP) {}
		
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes socket.
		///  </remarks>
		public TcpCommHandler(IPEndPoint remoteEP) : base(remoteEP){}
		
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes tcp server socket.
		///  </remarks>
		public TcpCommHandler(TcpClientEx tcpSocketEx) : base((ushort)((IPEndPoint)tcpSocketEx.Socket.LocalEndPoint).Port, (IPEndPoint)tcpSocketEx.Socket.RemoteEndPoint) {
			_socket = tcpSocketEx;
		}
		
		//
		#region Thread procedures
		protected override void TransmitterThreadProc() {
			ThreadMessage tmInMsg = null;
			while(_transmitterThreadQueue.Dequeue(out tmInMsg)) {
				switch(tmInMsg.ID) {
					case CommThreadMessage.TM_SEND:
						try {
							byte[] outBuff = ((CommThreadMessage)tmInMsg).Message;
							byte[] outBuffLengthBytes = BitConverter.GetBytes(outBuff.Length);
							_socket.GetStream().Write(outBuffLengthBytes, 0, outBuffLengthBytes.Length);
							_socket.GetStream().Write(outBuff, 0, outBuff.Length);
							_lastSendReceiveOccurredAt = DateTime.Now;
							//
						} catch(Exception e) {
							_isActive = false;
							if(_reportErrors) {
								Logger.WriteLog(ToString() + e.Message, Logger.LL_ERROR);
								Logger.WriteLog(ToString() + e.StackTrace, Logger.LL_ERROR);
								DispatchEvent(new ErrorEventArgs(ErrorEventArgs.eType.tTcpSocketError, e.Message));
							}
						}
						break;
				}
			}
		}
		//
		protected override void ReceiverThreadProc() {
			Logger.WriteLog(ToString() + "started", Logger.LL_DBG_EXT);
			NetworkStream stream_ = _socket.GetStream(); 
			while(_socket != null) {
				try {
					if(stream_.DataAvailable) {
						int readCount_ = 0;
						byte[] inBuffLengthBytes = new byte[4];
						// the length may come in more than one segment
						int lengthReadCount_ = 0;
						do {
							readCount_ = stream_.Read(inBuffLengthBytes, lengthReadCount_, inBuffLengthBytes.Length - lengthReadCount_);
							lengthReadCount_ += readCount_;
						} while(lengthReadCount_ < inBuffLengthBytes.Length && readCount_ > 0);
						if(lengthReadCount_ == inBuffLengthBytes.Length) {
							int totalReadCount_ = 0;
							int receivedMsgSize = BitConverter.ToInt32(inBuffLengthBytes, 0);
							if(receivedMsgSize < 0)
								throw new ProtocolViolationException("invalid message length " + receivedMsgSize);
							MemoryStream msgStream_ = new MemoryStream();
							byte[] chunk_ = new byte[Math.Min(receivedMsgSize, Math.Max(_socket.ReceiveBufferSize, 1))];
							do {
								readCount_ = stream_.Read(chunk_, 0, Math.Min(chunk_.Length, receivedMsgSize - totalReadCount_));
								msgStream_.Write(chunk_, 0, readCount_);
								totalReadCount_ += readCount_;
								_lastSendReceiveOccurredAt = DateTime.Now;
							} while(receivedMsgSize > totalReadCount_ && readCount_ > 0);
							byte[] inBuff = msgStream_.ToArray();
							// a message cut short by the peer's close is not passed on
							if(receivedMsgSize == totalReadCount_)
								DispatchEvent(new NetEventArgs(inBuff, _remoteEP));
						}
						//
					} else if(_socket.Socket.Poll(0, SelectMode.SelectRead) && _socket.Socket.Available == 0) {
						// readable with nothing to read: the peer has closed or reset the connection.
						// Uninitialize as the time to live does, on another thread: UnInit waits for this one.
						ThreadPool.QueueUserWorkItem(delegate { UnInit(); });
						break;
					} else {
						try {Thread.Sleep(50);} catch(Exception) {}
					}
				} catch(Exception e) {
					if(_reportErrors) {
						Logger.WriteLog(ToString() + e.Message, Logger.LL_ERROR);
						Logger.WriteLog(ToString() + e.StackTrace, Logger.LL_ERROR);
						DispatchEvent(new ErrorEventArgs(ErrorEventArgs.eType.tTcpSocketError, e.Message));
					}
				}
			}
			_isActive = false;
			if(_owner != null)
				_owner.RemoveFromList(this);
		}
		#endregion
		//
		#region Public methods
		/// <summary> Initializes the connection. </summary>
		/// <remarks> Connects to the remote endpoint if no socket is attached yet and starts the worker threads.
		///  </remarks>
		public override bool Init() {
			bool bRetVal = false;
			//
			_reportErrors = true;
			//
			try {
				if(_socket == null) {
					_socket =
						_localPort == 0 ?
						new TcpClientEx() :
						new TcpClientEx(new IPEndPoint(Dns.GetHostByName(Dns.GetHostName()).AddressList[0], _localPort));
					//
					_socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(false, 0));
					_socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
					//
					_socket.Connect(_remoteEP);
				}
				_socket.ReceiveTimeout = int.MaxValue;
				_socket.SendTimeout = int.MaxValue;
				_localPort = (ushort)((IPEndPoint)_socket.Socket.LocalEndPoint).Port;
				//
				bRetVal= StartThreads();
				_isActive = bRetVal;
				//
			} catch(Exception e) {
				Logger.WriteLog(ToString() + e.Message, Logger.LL_ERROR);
				Logger.WriteLog(ToString() + e.StackTrace, Logger.LL_ERROR);
				//
				NotifyErrorEventListeners(new ErrorEventArgs(ErrorEventArgs.eType.tTcpSocketError, e.Message));
				//
				if(_socket != null) {
					try {
						_socket.Close();
						_socket = null;
					} catch(Exception) {
						_socket = null;
					}
				}
			}
			return bRetVal;
		}
		//
		/// <summary> Uninitializes the connection. </summary>
		/// <remarks> Closes the socket and stops the worker threads.
		///  </remarks>
		public override bool UnInit() {
			bool bRetVal = false;
			_isActive = false;
			//
			try {
				Logger.WriteLog(ToString() + "uninitializing...", Logger.LL_DBG_EXT);
				//
				if(_socket != null) {
					_reportErrors = false;
					_socket.ReceiveTimeout = 0;
					try {
						_socket.Close();
					} catch(Exception e) {
						Logger.WriteLog(ToString() + e.Message, Logger.LL_ERROR);
					}
					_socket = null;
				}
				//
				bRetVal = StopThreads();
				GC.Collect();
				//
				if(_owner != null)
					_owner.RemoveFromList(this);
				//
			} catch(Exception e) {
				Logger.WriteLog(ToString() + e.Message, Logger.LL_ERROR);
				Logger.WriteLog(ToString() + e.StackTrace, Logger.LL_ERROR);
			}
			return bRetVal;
		}
		//
		/// <summary> Sends message. </summary>
		/// <return> Bool value indicating wether the operation is successful or not. </return>
		public override bool Send(byte[] msg) {
			bool bRetVal = false;
			//
			if(_socket != null) {
				_transmitterThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_SEND, msg, _remoteEP));
				bRetVal = true;
			} else {
				Logger.WriteLog(ToString() + "TcpCommHandler.Send: unknown/unavailable remote endpoint.");
			}
			//
			return bRetVal;
		}
		//
		/// <summary> Sends message. </summary>
		/// <remarks> not supported
		///  </remarks>
		/// <return> Bool value indicating wether the operation is successful or not. </return>
		public override bool SendTo(byte[] msg, IPEndPoint remoteEP) {
			bool bRetVal = false;
			Logger.WriteLog(ToString() + "TcpCommHandler.SendTo: unsupported.");
			return bRetVal;
		}
		#endregion
		//
		public override string ToString() {
			return string.Format("<TCP client (local port {0}) for {1}> ", _localPort, _remoteEP);
		}
		
		//
		#region IGMP
		/// <summary> Join multicast group. </summary>
		/// <remarks> Not supported on TCP.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/>
		/// <return> Bool value indicating wether the operation is successful or not. </return>
		public override bool JoinMulticastGroup(IPAddress multicastAddr) {
			Logger.WriteLog(ToString() + "IGMP insupported", Logger.LL_ERROR);
			//
			return false;
		}
		
		//
		/// <summary> Join multicast group. </summary>
		/// <remarks> Join multicast group on specific network interface (specified by its interface index). Not supported on TCP.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/>
		/// <return> Bool value indicating wether the operation is successful or not. </return>
		public override bool JoinMulticastGroup(int ifindex, IPAddress multicastAddr) {
			Logger.WriteLog(ToString() + "IGMP insupported", Logger.LL_ERROR);
			//
			return false;
		}

		//
		/// <summary> Join multicast group. </summary>
		/// <remarks> Join multicast group with specific time-to-live interval. Not supported on TCP.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/>
		/// <return> Bool value indicating wether the operation is successful or not. </return>
		public override bool JoinMulticastGroup(IPAddress multicastAddr, int timeToLive) {
			Logger.WriteLog(ToString() + "IGMP insupported", Logger.LL_ERROR);
			//
			return false;
		}

		//
		/// <summary> Leave multicast group. </summary>
		/// <remarks> Not supported on TCP.
		///  </remarks>
		/// <seealso cref="JoinMulticastGroup(IPAddress)"/>
		public override void DropMulticastGroup(IPAddress multicastAddr) {
			Logger.WriteLog(ToString() + "IGMP insupported", Logger.LL_ERROR);
		}
		
		//
		/// <summary> Leave multicast group. </summary>
		/// <remarks> Not supported on TCP.
		///  </remarks>
		/// <seealso cref="JoinMulticastGroup(IPAddress)"/>
		public override void DropMulticastGroup(IPAddress multicastAddr, int ifindex) {
			Logger.WriteLog(ToString() + "IGMP insupported", Logger.LL_ERROR);
		}
		#endregion
	}
}
