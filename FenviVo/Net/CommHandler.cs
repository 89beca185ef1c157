using System;
using System.Timers;
using System.Threading;
using System.Net;
using System.Runtime.CompilerServices;
using FenviVo.Threading;
using FenviVo.Events;
using FenviVo.Generic;

namespace FenviVo.Net {
	#region CommThreadMessage Class
	internal class CommThreadMessage : FenviVo.Threading.ThreadMessage {
		public const uint TM_SEND = 1001;
		//
		private byte[] _message = null;
		private IPEndPoint _remoteEP = null;
		//
		public CommThreadMessage(uint id) : base(id) {}
		//
		public CommThreadMessage(uint id, byte[] message, IPEndPoint remoteEP) : base(id) {
			_message = message;
			_remoteEP = remoteEP;
		}
		//
		public byte[] Message { get { return _message; } }
		public IPEndPoint RemoteEP { get { return _remoteEP; } }
	}
	#endregion

	/// <summary> Base class describing unified transport/network layer utility. </summary>
	public abstract class CommHandler {
		#region Fields
		protected ushort _localPort = 0;
		protected IPEndPoint _remoteEP = null;
		//
		protected Thread _thrdTransmitter = null;
		protected ThreadQueue _transmitterThreadQueue = null;
		//
		protected Thread _thrdReceiver = null;
		protected ThreadQueue _receiverThreadQueue = null;
		//
		private Thread _thrdDispatcher = null;
		private ThreadQueue _dispatcherThreadQueue = null;
		//
		private NetEventHandler _eventNetEvent = null;
		private ErrorEventHandler _eventErrorEvent = null;
		private InternalEventHandler _eventInternalEvent = null;
		//
		#endregion
		//
		#region Protected methods
		protected abstract void TransmitterThreadProc();
		protected abstract void ReceiverThreadProc();
		#endregion
		//
		#region Network events
		/// <summary> Notify network event listeners. </summary>
		/// <remarks> Should be called by inheriting class to notify network event listeners. Events are fired to all registered event listeners.
		///  </remarks>
		/// <seealso cref="NotifyErrorEventListeners"/>
		protected void NotifyNetEventListeners(NetEventArgs e) {
			if(_eventNetEvent != null)
				_eventNetEvent(this, e);
		}
		//
		/// <summary> Notify error event listeners. </summary>
		/// <remarks> Should be called by inheriting class to notify error event listeners. Events are fired to all registered event listeners.
		///  </remarks>
		/// <seealso cref="NotifyNetEventListeners"/> 
		protected void NotifyErrorEventListeners(ErrorEventArgs e) {
			if(_eventErrorEvent != null)
				_eventErrorEvent(this, e);
		}
		//
		/// <summary> Notify internal event listeners. </summary>
		/// <remarks> Should be called by inheriting class to notify internal event listeners. Events are fired to all registered event listeners.
		///  </remarks>
		protected void NotifyInternalEventListeners(InternalEventArgs e) {
			if(_eventInternalEvent != null)
				_eventInternalEvent(this, e);
		}
		//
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
		#region Non-abstract public methods
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes base class.
		///  </remarks>
		public CommHandler(ushort localPort) {
			_localPort = localPort;
		}
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes base class.
		///  </remarks>
		public CommHandler(ushort localPort, IPEndPoint remoteEP) {
			_localPort = localPort;
			_remoteEP = remoteEP;
		}
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes base class.
		///  </remarks>
		public CommHandler(IPEndPoint remoteEP) {
			_remoteEP = remoteEP;
		}
		#endregion
		#region Transport protocol independent members

		protected bool _isActive = false;
		//
		protected ICommHandlerOwner _owner = null;
		//
		protected System.Timers.Timer _tmrInactivityDetection = null;
		protected bool _isInactivityDetectionTimerActive = false;
		protected DateTime _lastSendReceiveOccurredAt = DateTime.Now;
		//
		protected TimeSpan _timeToLive = TimeSpan.MaxValue;
		protected bool _reportErrors = true;
		//
		protected long _hash = DateTime.Now.Ticks;
		
		//
		protected void OnInactivityDetectionTimerEvent(object source, ElapsedEventArgs e) {
			if(_isInactivityDetectionTimerActive)
				if(0 > _timeToLive.CompareTo(DateTime.Now.Subtract(_lastSendReceiveOccurredAt))) {
					Logger.WriteLog(ToString() + "self uninitialization due to the TTL (" + _timeToLive.ToString() + ")", Logger.LL_DBG_EXT);
					_isInactivityDetectionTimerActive = false;
					UnInit();
				}
		}
		
		//
		private void OnTransmitterQueueCountChanged(object sender, EventArgs e) {
			NotifyInternalEventListeners(new InternalEventArgs(InternalEventArgs.eType.tOutQueueSizeChanged, _transmitterThreadQueue.Count));
		}
		//
		#region Properties
		public bool IsActive {get {return _isActive;}}
		#endregion
		//
		#region Thread implementation
		protected bool StartThreads() {
			bool bRetVal = false;
			//
			_thrdDispatcher = new Thread(new ThreadStart(DispatcherThreadProc));
			_dispatcherThreadQueue = new ThreadQueue(_thrdDispatcher);
			_thrdDispatcher.Start();
			//
			_thrdTransmitter = new Thread(new ThreadStart(TransmitterThreadProc));
			_thrdTransmitter.Priority = ThreadPriority.AboveNormal;
			_transmitterThreadQueue = new ThreadQueue(_thrdTransmitter);
			_transmitterThreadQueue.CountChanged += new EventHandler(OnTransmitterQueueCountChanged);
			_thrdTransmitter.Start();
			//
			_thrdReceiver = new Thread(new ThreadStart(ReceiverThreadProc));
			_thrdReceiver.Priority = ThreadPriority.AboveNormal;
			_receiverThreadQueue = new ThreadQueue(_thrdReceiver);
			_thrdReceiver.Start();
			//
			while(!_thrdDispatcher.IsAlive && !_thrdTransmitter.IsAlive && !_thrdReceiver.IsAlive) {
				try {Thread.Sleep(1);} catch(Exception) {}
			}
			//
			_tmrInactivityDetection = new System.Timers.Timer(1000.0);
			_tmrInactivityDetection.Elapsed += new ElapsedEventHandler(OnInactivityDetectionTimerEvent);
			_tmrInactivityDetection.AutoReset = true;
			_tmrInactivityDetection.Enabled = true;
			_isInactivityDetectionTimerActive = true;
			//
			bRetVal = true;
			//
			return bRetVal;
		}
		//
		protected bool StopThreads() {
			bool bRetVal = false;
			//
			_isInactivityDetectionTimerActive = false;
			if(_tmrInactivityDetection != null) {
				_tmrInactivityDetection.Stop();
				_tmrInactivityDetection = null;
			}
			//
			if(_thrdTransmitter != null && _thrdTransmitter.IsAlive) {
				_transmitterThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_QUIT));
				_thrdTransmitter.Join();
				_thrdTransmitter = null;
			}
			//
			if(_thrdReceiver != null && _thrdReceiver.IsAlive) {
				_receiverThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_QUIT));
				_thrdReceiver.Join();
				_thrdReceiver = null;
			}
			//
			if(_thrdDispatcher != null && _thrdDispatcher.IsAlive) {
				_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_QUIT));
				_thrdDispatcher.Join();
				_thrdDispatcher = null;
			}
			//
			_eventNetEvent = null;
			_eventErrorEvent = null;
			bRetVal = true;
			//
			return bRetVal;
		}
		
		
		protected void DispatchEvent(NetEventArgs e) {
			_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_DISPATCH_NET_EVENT, e));
		}
		
		//
		protected void DispatchEvent(ErrorEventArgs e) {
			_dispatcherThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_DISPATCH_ERROR_EVENT, e));
		}
		
		//
		private void DispatcherThreadProc() {
			ThreadMessage o = null;
			while(_dispatcherThreadQueue.Dequeue(out o)) {
				switch(o.ID) {
					case DispatcherThreadMessage.TM_DISPATCH_NET_EVENT:
						NotifyNetEventListeners((NetEventArgs)((DispatcherThreadMessage)o).Event);
						break;
	
					case DispatcherThreadMessage.TM_DISPATCH_ERROR_EVENT:
						NotifyErrorEventListeners((ErrorEventArgs)((DispatcherThreadMessage)o).Event);
						break;
				}
			}
		}
		#endregion
		
		public ushort LocalPort {get {return _localPort;}}
		
		public IPEndPoint RemoteEP {get {return _remoteEP;}}
		//
		public ICommHandlerOwner Owner {
			get {return _owner;}
			set {_owner = value;}
		}
		//
		public TimeSpan TimeToLive {
			get {return _timeToLive;}
			set {_timeToLive = value;}
		}
		//
		public long Hash {
			get {return _hash;}
			set {_hash = value;}
		}
		//
		public int OutQueueSize {
			get {
				if(_transmitterThreadQueue == null)
					return 0;
				else
					return _transmitterThreadQueue.Count;
			}
		}
		
		#endregion
		#region Transport protocol specific members
		/// <summary> Initializes the handler. </summary>
		/// <remarks> Should be implemented in a child class. </remarks>
		/// <return> Boolean indicated whether the action was successful. </return>
		public abstract bool Init();
		//
		/// <summary> Uninitializes the handler. </summary>
		/// <remarks> Should be implemented in a child class. </remarks>
		/// <return> Boolean indicated whether the action was successful. </return>
		public abstract bool UnInit();
		//
		/// <summary> Sends message. </summary>
		/// <remarks> Describes interface for sending fully encoded messages. Should be implemented in a child class. </remarks>
		/// <return> Boolean indicated whether the action was successful. </return>
		public abstract bool Send(byte[] msg);
		
		//
		/// <summary> Sends message. </summary>
		/// <remarks> Describes interface for sending fully encoded messages to a given endpoint. Should be implemented in a child class. </remarks>
		/// <return> Boolean indicated whether the action was successful. </return>
		public abstract bool SendTo(byte[] msg, IPEndPoint remoteEP);
		
		//
		#region Multicasting
		
		/// <summary> Join multicast group. </summary>
		/// <remarks> Describes interface for IP multicasting. Should be implemented in a child class.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/> 
		public abstract bool JoinMulticastGroup(IPAddress multicastAddr);
		
		//
		/// <summary> Join multicast group. </summary>
		/// <remarks> Describes interface for IP multicasting. Should be implemented in a child class.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/> 
		public abstract bool JoinMulticastGroup(int ifindex, IPAddress multicastAddr);
		
		//
		/// <summary> Join multicast group. </summary>
		/// <remarks> Describes interface for IP multicasting. Should be implemented in a child class.
		///  </remarks>
		/// <seealso cref="DropMulticastGroup(IPAddress)"/> 
		public abstract bool JoinMulticastGroup(IPAddress multicastAddr, int timeToLive);
		
		//
		/// <summary> Leave multicast group. </summary>
		/// <remarks> Describes interface for IP multicasting. Should be implemented in a child class.
		///  </remarks>
		/// <seealso cref="JoinMulticastGroup(IPAddress)"/> 
		public abstract void DropMulticastGroup(IPAddress multicastAddr);
		
		//
		/// <summary> Leave multicast group. </summary>
		/// <remarks> Describes interface for IP multicasting. Should be implemented in a child class.
		///  </remarks>
		/// <seealso cref="JoinMulticastGroup(IPAddress)"/> 
		public abstract void DropMulticastGroup(IPAddress multicastAddr, int ifindex);
		#endregion
		#endregion
	}
	//
	#region DispatcherThreadMessage Class
	internal class DispatcherThreadMessage : FenviVo.Threading.ThreadMessage {
		public const uint TM_DISPATCH_NET_EVENT = 1001;
		public const uint TM_DISPATCH_ERROR_EVENT = 1002;
		//
		private EventArgs _event = null;
		//
		public DispatcherThreadMessage(uint id) : base(id) {}
		//
		public DispatcherThreadMessage(uint id, EventArgs e) : base(id) {
			_event = e;
		}
		//
		public EventArgs Event {get {return _event;}}
	}
	#endregion
	//
	#region ConnectivityEventArgs Class
	
	/// <summary> Connectivity event argument class. </summary>
	/// <remarks> Contains all relevant information describing connectivity events. Can be easily extended.
	///  </remarks>
	public class ConnectivityEventArgs : EventArgs {
		public enum eLevel {lHigh, lMedium, lLow, lNone};
		//
		private eLevel _level = eLevel.lNone;
		private int _halfRoundtrip = 0;
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes event argument.
		///  </remarks>
		public ConnectivityEventArgs(eLevel level, int halfRoundtrip) {
			_level = level;
			_halfRoundtrip = halfRoundtrip;
		}
		//
		/// <summary> Constructor. </summary>
		/// <remarks> Constructs and initializes event argument.
		///  </remarks>
		public ConnectivityEventArgs(int halfRoundtrip) {
			_level = TimeToLevel(halfRoundtrip);
			_halfRoundtrip = halfRoundtrip;
		}
		//
		private eLevel TimeToLevel(int halfRoundtrip) {
			eLevel level_ = eLevel.lNone;
			//
			if(halfRoundtrip < 300)
				level_ = eLevel.lHigh;
			else if(halfRoundtrip >= 300 && halfRoundtrip < 600)
				level_ = eLevel.lMedium;
			else if(halfRoundtrip >= 600 && halfRoundtrip < 900)
				level_ = eLevel.lLow;
			//
			return level_;
		}
		//
		public eLevel Level {get {return _level;}}
		public int HalfRoundtrip {get {return _halfRoundtrip;}}
		//
		public override string ToString() {
			return string.Format("ConnectivityEvent:level={0}:half_roundtrip={1}", _level, _halfRoundtrip);
		}
	}
	#endregion
}
