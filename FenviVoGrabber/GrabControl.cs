/*
 * Coordinates a grabber application built around a single shared instance. It owns one Grabber per
 * capture device, each with a saved profile, plus a current AppState object, a NetHandler that
 * talks to the presence server, a keep-alive ping timer and a one-second scheduler timer.
 * GetInstance loads settings and profiles and builds the grabbers. Init then enters the
 * disconnected state, opens the network handler and starts pinging, and DestroyInstance tears
 * everything down. UI, network, error and internal events are each handled under their own lock
 * and passed to the current state, which changes state through SetState and reaches the UI through
 * SetUI. Grabber state changes are sent to the presence server and shown in the UI as on/off mode.
 */
using System;
using System.Net;
using System.Timers;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using FenviVo.Generic;
using FenviVo.Common;

using FenviVo.Net;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	public class GrabControl
	{	
		#region enums
		
		/// <summary>
		/// State classes cast these values to byte in tControlStateChanged callbacks; the State
		/// property returns sDisconnected until a state has been set.
		/// </summary>
		public enum eState
		{
			sDisconnected = 0,
			sRegistration = 1,
			sAuthentication = 2,
			sReady = 3,
			sRecharge = 4,
			sDisabled = 5
		}
		/// <summary>
		/// Cast to byte and sent to the UI: sAuto when StartScheduledTasks runs, sManual when
		/// StopScheduledTasks runs.
		/// </summary>
		public enum eSchedulerState
		{
			sAuto = 0, // schedule grabbers
			sManual = 1 // don't changes grabbers activity timings
		}
		
		#endregion
		#region constants
		
		private const String PROFILE_DB_FILE = "grabprofdb.xml";
		// interval between pings in ms
		private const int INTERVAL_BETWEEN_PINGS = 2 * 1000; 
		// if server does not reply with pong for this period
		// client assumes that server is missing (timeout in ms)
		private const int PRESENCE_SERVER_ABSENCE_TIMEOUT = 5*1000;
		// scheduler timer interval to make it work for seconds rather than minutes
		private const int SCHEDULE_TIMER_INTERVAL = 1000; // 1000 ms = 1 second
		
		#endregion
		#region members
		
		/// <summary>
		/// Created on demand by GetInstance and cleared by DestroyInstance.
		/// </summary>
		private static GrabControl _this = null;
		
		/// <summary>
		/// Minimum gap of 10 ms that Schedule keeps between any two grabber starts or stops,
		/// measured from _lastGrabberStarted.
		/// </summary>
		private TimeSpan INTERVAL_BETWEEN_GRABBER_STARTS = new TimeSpan(0,0,0,0,10);
		
		private AppState _state;
		private Settings _settings;
		
		/// <summary>
		/// Comes from Grabber.EnumerateProfiles; the constructor uses the first entry's key and
		/// value as the default for devices that have no saved profile.
		/// </summary>
		private SortedList _encoderProfiles;
		private ArrayList _grabbers;
		/// <summary>
		/// Loaded from the XML profile database; profiles for newly found devices are appended
		/// here, so SaveConfiguration writes them out.
		/// </summary>
		private ArrayList _grabberProfiles;
		private GrabberProfileDatabase _db;
		
		protected System.Timers.Timer _tmrScheduler;
		/// <summary>
		/// Time of the last change made by the scheduler; it starts at DateTime.MinValue, so the
		/// first scheduled start is not held back.
		/// </summary>
		private DateTime _lastGrabberStarted;
		
		private NetHandler _netHandler;
		private System.Threading.Timer _tmrKeepAlive;
		/// <summary>
		/// Written under _pingerLock by HandlePingReply and read by OnKeepAlive to decide whether
		/// the server is late or absent.
		/// </summary>
		private DateTime _lastPingReply;
		
		private IPEndPoint _externalIP;
		
		#region locks
		
		/// <summary>
		/// One lock per event category, so events of the same kind reach the state one at a time,
		/// while different kinds can run concurrently.
		/// </summary>
		private object _internalEventLock;
		private object _netEventLock;
		private object _uiEventLock;
		private object _uiCallbackEventLock;
		private object _errorEventLock;
		private object _pingerLock;
		
		#endregion
		#region listener
		
		//
		// Callbacks for UI network ready check up
		//
		public event FenviVo.Events.UICallbackEventHandler UIReflectionRequired
		{
			// The synchronized accessors lock on this instance, whereas SetUI reads the delegate
			// under _uiCallbackEventLock.
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { _UIReflectionRequired += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { _UIReflectionRequired -= value; }
		}
		
		//
		// Callback for app connectivity check up
		//
		public event FenviVo.Net.ConnectivityEventHandler ConnectivityChanged
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { _ConnectivityChanged += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { _ConnectivityChanged -= value; }
		}
		
		private FenviVo.Events.UICallbackEventHandler _UIReflectionRequired = null;
		private FenviVo.Net.ConnectivityEventHandler _ConnectivityChanged = null;
		
		#endregion
		#endregion
		
		/// <summary>
		/// Settings and the profile database must load before the device loop, which pairs each
		/// device with the saved profile whose Grabber string equals the device name.
		/// </summary>
		private GrabControl()
		{
			_internalEventLock = new object();
			_netEventLock = new object();
			_uiEventLock = new object();
			_uiCallbackEventLock = new object();
			_errorEventLock = new object();
			_pingerLock = new object();

			_settings = new Settings(null);
			_settings.Load();
			_db = new GrabberProfileDatabase(PROFILE_DB_FILE);
			LoadConfiguration();
			_encoderProfiles = Grabber.EnumerateProfiles();

			// one grabber per device, with its saved profile or a new one
			_grabbers = new ArrayList();
			foreach(string device in Grabber.EnumerateDevices())
			{
				GrabberProfile profile = null;
				foreach(GrabberProfile p in _grabberProfiles)
				{
					if(device.Equals(p.Grabber))
					{
						profile = p;
						break;
					}
				}
				if(profile == null)
				{
					// With no encoder profiles the key becomes "-1", which still parses as an
					// integer wherever the key is later parsed.
					profile = new GrabberProfile(device, _encoderProfiles.Count > 0
						? new KeyValue(_encoderProfiles.GetKey(0).ToString(), (string)_encoderProfiles.GetByIndex(0))
						: new KeyValue("-1", ""), false, "", device);
					_grabberProfiles.Add(profile);
				}
				Grabber g = new Grabber(profile);
				g.Init();
				g.StateEventHandler += new GrabberStateEventHandler(OnGrabberStateEvent);
				_grabbers.Add(g);
			}
			// Starting from now keeps the first keep-alive from counting the whole span since
			// DateTime.MinValue as latency.
			_lastPingReply = DateTime.Now;
		}
		
		/// <summary>
		/// The log is opened only when the first instance is constructed; later calls return that
		/// same instance until DestroyInstance.
		/// </summary>
		public static GrabControl GetInstance()
		{
			if(_this == null)
			{
				Logger.OpenLog("fenvivograbber.log", null);
				_this = new GrabControl();
			}
			return _this;
		}
		// call it last
		public static void DestroyInstance()
		{
			// After OnDestroy the log is closed and the instance dropped, so a later GetInstance
			// builds a new one and reopens the log.
			if(_this != null)
			{
				_this.OnDestroy();
			}
			Logger.CloseLog();
			_this = null;
			System.GC.Collect();
		}
		
		/// <summary>
		/// Teardown order: the scheduler and all grabbers stop first, then profiles are saved and
		/// grabbers uninitialised. The pinger stops before the network handler is released, and
		/// settings are saved last.
		/// </summary>
		private void OnDestroy()
		{
			// stop long distinct calculations
			StopScheduledTasks();
			// write down grabber profiles
			SaveConfiguration();
			foreach (Grabber g in _this._grabbers)
			{
				g.UnInit();
			}
			
			StopPinger();
			if(_netHandler != null)
			{
				_netHandler.UnInit();
			}
			_settings.Save();
		}
		
		// main state loop
		public void SetState(AppState state)
		{
			// we cannot remain  in the same state
			if(_state != null && _state.Equals(state))
			{
				return;
			}
			// go to new state
			if(_state != null)
			{
				// The old state is left before the new one starts; Init receives this instance and
				// may call SetUI, NetHandler or StopScheduledTasks.
				_state.UnInit();
			}
			_state = state;
			_state.Init(this);
		}
		
		/// uiCallbackEventLock, UIReflectionRequired
		public void SetUI(object sender, UICallbackEventArgs e)
		{
			lock(_uiCallbackEventLock)
			{
				if(_UIReflectionRequired != null)
				{
					// important call
					_UIReflectionRequired(sender, e);
				}
			}
		}
		// uiEventLock, _state.HandleUIEvent
		public void OnUIEvent(object sender, UIEventArgs e)
		{
			// Exceptions from UI and network handlers are logged and swallowed; the error and
			// internal handlers have no such guard, so their exceptions reach the caller.
			try
			{
			lock(_uiEventLock)
			{
				_state.HandleUIEvent(sender, e);
			}//lock
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
			}
		}
		// netEventLock, _state.HandleNetEvent, NotifyConnectivityListeners
		private void OnNetEvent(object sender, NetEventArgs e)
		{
			try
			{
			
				lock(_netEventLock)
				{
					_state.HandleNetEvent(sender, e);
				}//lock
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
			}
		}
		// errorEventLock, _state.HandleErrorEvent
		private void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			lock(_errorEventLock)
			{
				_state.HandleErrorEvent(sender, e);
			}//lock
		}
		// internalEventLock, _state.HandleInternalEvent
		private void OnInternalEvent(object sender, InternalEventArgs e)
		{
			lock(_internalEventLock)
			{
				_state.HandleInternalEvent(sender, e);
			}//lock
		}

		// pingerLock, Listeners(EventHandlerClient)
		// this call has been made by OnNetEvent (netEventLock), prepare to catch deadlocks
		public void NotifyConnectivityListeners(ConnectivityEventArgs e)
		{
			// Takes no lock of its own; both callers in this class hold _pingerLock, and listeners
			// run synchronously on the caller's thread.
			if(_ConnectivityChanged != null)
			{
				// important call
				_ConnectivityChanged(this, e);
			}
		}
		
		/// prapare for smart initial calls
		public void Init()
		{
			//
			// start connection
			//
			// for now we must make state idle explicitely
			SetState(DisconnectedState.GetInstance());
			// The network handler targets the endpoints from Settings.PresenceServer. If
			// NetHandler.Init returns false, pinging never starts and nothing here retries it.
			_netHandler = new NetHandler(Settings.PresenceServer.IP, new NetEventHandler(OnNetEvent), new ErrorEventHandler(OnErrorEvent));
			if(_netHandler.Init())
			{
				// ping presence server by certain time interval
				StartPinger();
			}
		}
		
		/// distribute grabber status
		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
		{
			// Only a grabber from this list has its status sent; an unknown sender skips the
			// report but still drives the UI mode below.
			foreach(Grabber g in _grabbers)
			{
				if(g.Equals(sender))
				{
					DistributeGrabberStatus(g);
					break;
				}
			}
			
			// Any grabber entering sRunning switches the UI on; otherwise the UI goes off only
			// once no grabber is still running.
			if(eGrabberState.sRunning == e.State)
			{
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tGrabberModeChanged, (byte)eMode.mOn));
				return;
			}
			
			bool isActive = false;
			foreach(Grabber g in _grabbers)
			{
				if(eGrabberState.sRunning == g.State)
				{
					isActive = true;
					break;
				}
			}
			if(!isActive)
			{
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tGrabberModeChanged, (byte)eMode.mOff));
			}
		}
		
		public void DistributeGrabberStatus(Grabber g)
		{
			ArrayList statuses = new ArrayList();
			// The report carries one status; the error text is filled in only in the sError state
			// and is empty otherwise.
			statuses.Add(new GrabberStatus(_externalIP, Dns.GetHostName(), 
												g.Profile.Alias, 
												g.Profile.Grabber, 
												g.Profile.EncoderProfile.Key, 
												g.Profile.PublishingPoint, 
												g.Profile.On.ToString(),
												g.Profile.Off.ToString(),
												g.Profile.AlwaysOn,
											 	g.State,
											 	g.Guid,
											 	g.Profile.SaveCapture,
											 	g.State == eGrabberState.sError ? g.LastErrorDescription : ""));
			_netHandler.SendMessageToPresenceServer(new GrabberStatusResp(eOriginatorType.oGrabber, _settings.User.Login, statuses, ""));
		}
		
		public void DistributeGrabberActivationReport(Grabber g, eMode mode, eActivationType activationType)
		{
			// int.Parse throws if the encoder profile key is not an integer.
			_netHandler.SendMessageToPresenceServer(new GrabberActivationReport(eOriginatorType.oGrabber, g.Profile.Alias, activationType, mode, int.Parse(g.Profile.EncoderProfile.Key)));
		}
		
		public bool SendRegistrationRequest(UserInfo user)
		{
			bool bSent = _netHandler.SendMessageToPresenceServer(new RegistrationReq(eOriginatorType.oGrabber, user));
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, bSent ? "Registering, please wait..." : "Registration request hasn not been sent"));
			return bSent;
		}
		
		public bool SendAuthenticationRequest(UserInfo user)
		{
			return _netHandler.SendMessageToPresenceServer(new AuthenticationReq(eOriginatorType.oGrabber, user));
		}
		
		public bool LoadConfiguration()
		{
			_grabberProfiles = _db.Load();
			return true;
		}
		public bool SaveConfiguration()
		{
			return _db.Save(_grabberProfiles);
		}
		
		// start/stop scheduler activity (server can tamper of it)
		public void StartScheduledTasks()
		{
			// Each call creates a new one-second repeating timer; its Elapsed event runs on a
			// thread-pool thread, so Schedule can run alongside event handlers.
			_tmrScheduler = new System.Timers.Timer(SCHEDULE_TIMER_INTERVAL);
			_tmrScheduler.Elapsed += new ElapsedEventHandler(OnSchedulerEvent);
			_tmrScheduler.AutoReset = true;
			_tmrScheduler.Enabled = true;
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSchedulerStateChanged, (byte)eSchedulerState.sAuto));
		}
		
		public void StopScheduledTasks()
		{
			if(_tmrScheduler != null)
			{
				_tmrScheduler.Stop();
				_tmrScheduler = null;
			}
			// Every grabber is stopped, whatever its state and whoever started it.
			foreach(Grabber g in _grabbers)
			{
				g.Stop();
			}
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSchedulerStateChanged, (byte)eSchedulerState.sManual));
		}
		
		protected void OnSchedulerEvent(object source, ElapsedEventArgs e)
		{
			// read once: StopScheduledTasks may clear the field on another thread meanwhile
			System.Timers.Timer tmrScheduler = _tmrScheduler;
			if(null != tmrScheduler)
			{
				// Restores the one-second period if the interval was changed elsewhere.
				if((double)SCHEDULE_TIMER_INTERVAL != tmrScheduler.Interval)
				{
					tmrScheduler.Interval = SCHEDULE_TIMER_INTERVAL;
				}
				Schedule();
			}
		}
		
		/// <summary>
		/// Starts idle grabbers whose schedule is active and stops running ones whose schedule is
		/// not; grabbers in other states are left alone. Starts and stops share
		/// _lastGrabberStarted, so a grabber that misses the 10 ms window is retried on a later
		/// tick.
		/// </summary>
		public void Schedule()
		{
			foreach(Grabber g in _grabbers)
			{
				if(ShouldGrabberBeActive(g.Profile))
				{
					// try to start one grabber at a time
					// 'cause starting all them at a time causes
					// stick reports going to Presence Server
					if(eGrabberState.sIdle == g.State)
					{
						DateTime now = DateTime.Now;
						// Example: a start at 12:00:00.000 sets _lastGrabberStarted; another
						// grabber checked at 12:00:00.004 gives 11:59:59.994, which is earlier, so
						// it waits.
						if(now.Subtract(INTERVAL_BETWEEN_GRABBER_STARTS).CompareTo(_lastGrabberStarted) >= 0)
						{
							Logger.WriteLog(String.Format("scheduler starts grabber {0}", g.Profile.Grabber));
							g.Start();
							_lastGrabberStarted = DateTime.Now;
						}
					}
				}
				else
				{
					if(eGrabberState.sRunning == g.State)
					{
						DateTime now = DateTime.Now;
						if(now.Subtract(INTERVAL_BETWEEN_GRABBER_STARTS).CompareTo(_lastGrabberStarted) >= 0)
						{
							Logger.WriteLog(String.Format("scheduler stops grabber {0}", g.Profile.Grabber));
							g.Stop();
							_lastGrabberStarted = DateTime.Now;
						}
					}
				}
			}
		}
		/// <summary>
		/// AlwaysOn skips the schedule; otherwise the On and Off times of day are placed on today's
		/// date to seconds precision.
		/// </summary>
		public bool ShouldGrabberBeActive(GrabberProfile profile)
		{
			if(profile.AlwaysOn)
			{
				return true;
			}
			DateTime now = DateTime.Now;
			DateTime onTime = new DateTime(now.Year, now.Month, now.Day, profile.On.Hour, profile.On.Minute, profile.On.Second, 0);
			DateTime offTime = new DateTime(now.Year, now.Month, now.Day, profile.Off.Hour, profile.Off.Minute, profile.Off.Second, 0);
			// currentTime >= onTime && currentTime < offTime, or either of them when the off time
			// comes first in the day (a schedule over midnight)
			if(offTime.CompareTo(onTime) < 0)
				return now.CompareTo(onTime)>=0 || now.CompareTo(offTime) < 0;
			// Example: On 22:00 and Off 06:00 put off first, so 23:30 and 05:00 are active and
			// 12:00 is not; On 08:00 and Off 18:00 are active from 08:00 up to but excluding
			// 18:00. Equal On and Off times are never active.
			return now.CompareTo(onTime)>=0 && now.CompareTo(offTime) < 0;
		}
		
		#region Pinger
		
		private bool StartPinger()
		{
			// Due time 0 fires the first keep-alive at once, then every PingFreq ms as read at
			// start; replacing ClientSettings later does not change this period.
			_tmrKeepAlive = new System.Threading.Timer(new TimerCallback(OnKeepAlive), null, 0, _settings.ClientSettings.PingFreq);
			return true;
		}
		
		private bool StopPinger()
		{
			if(_tmrKeepAlive != null)
			{
				_tmrKeepAlive.Dispose();
				_tmrKeepAlive = null;
			}
			return true;
		}
		
		// pingerLock, NotifyConnectivityListeners
		private void OnKeepAlive(object param)
		{
			int roundTripLatency;
			lock(this._pingerLock)
			{
				DateTime now = DateTime.Now;
				roundTripLatency = Util.SystemDateTimeTicksToMs(now.Subtract(_lastPingReply).Ticks);
				// When late, listeners get half the gap between the last reply and one ping period
				// ago: with PingFreq 2000 and a reply 5 s old, that is (5 - 2) / 2 = 1.5 s.
				// PingFreq is divided by 1000 as an integer, so 2500 counts as 2 s, and listeners
				// run while _pingerLock is held.
				if(roundTripLatency > _settings.ClientSettings.PingFreq)
				{
					// assume presence server is missing
					// move towards new one
					if(roundTripLatency >= this._settings.ClientSettings.ServerAbsenceTimeout)
					{
						// Past ServerAbsenceTimeout the app drops to the disconnected state,
						// replaces client and presence server settings with new objects and points
						// the handler at the new endpoints, so the ping below goes there.
						SetState(DisconnectedState.GetInstance());
						_settings.ClientSettings = new ClientSettings();
						_settings.PresenceServer = new PresenceServer();
						_netHandler.PresenceServerIP = _settings.PresenceServer.IP;
					}
					// feed listeners with falacious connectivity change info
					roundTripLatency = Math.Abs(Util.SystemDateTimeTicksToMs((_lastPingReply.Ticks - DateTime.Now.Subtract(new TimeSpan(0, 0,
						_settings.ClientSettings.PingFreq / SCHEDULE_TIMER_INTERVAL)).Ticks) / 2));
					
					// holds pingerLock for long period
					NotifyConnectivityListeners(new ConnectivityEventArgs(roundTripLatency));
				}
			}//lock
			// A ping goes out on every tick, whether late or not, outside the lock, carrying the
			// login and assembly version.
			_netHandler.SendMessageToPresenceServer(new Ping(eOriginatorType.oGrabber, _settings.User.Login, Version));
		}
		#endregion
		#region properties
		
		public ArrayList Grabbers { get { return _grabbers; } }
		public SortedList EncoderProfiles { get { return _encoderProfiles; } }
			
		/// <summary>
		/// True from StartScheduledTasks until StopScheduledTasks clears the timer.
		/// </summary>
		public bool IsSchedulerActive { get  { return (null != _tmrScheduler); } }
		
		/// <summary>
		/// Shares _pingerLock with OnKeepAlive. Latency is half the local tick gap since
		/// msg.Timestamp, so a stamp 80 ms old reports 40 ms.
		/// </summary>
		public void HandlePingReply(PingReply msg)
		{
			int rtl;
			lock(_pingerLock)
			{
				_lastPingReply = DateTime.Now;
				_settings.User.ServiceType = msg.ServiceType;
				rtl = Util.SystemDateTimeTicksToMs((_lastPingReply.Ticks - msg.Timestamp) / 2);
				NotifyConnectivityListeners(new ConnectivityEventArgs(rtl));
			}//lock
		}
			
		
		/// <summary>
		/// Allowed when the encoder key, parsed as an integer, is within the yield's MaximumBitrate
		/// and fewer than SimultaneousBroadcast grabbers are neither idle nor in error. The grabber
		/// asked about counts too if it is already active. Example: a limit of 2 with one active
		/// gives true, and with two gives false. Any exception, such as a non-numeric key, gives
		/// false.
		/// </summary>
		public bool CanGrabberBeStarted(Grabber grabber)
		{
			try
			{
				Yield y = _settings.ServicePolicy.GetYield(_settings.User.ServiceType);
				if(y.MaximumBitrate >= int.Parse(grabber.Profile.EncoderProfile.Key))
				{
					int nRunningGrabbers = 0;
					foreach(Grabber g in _grabbers)
					{
						if(eGrabberState.sIdle != g.State && eGrabberState.sError != g.State)
						{
							nRunningGrabbers++;
						}
					}
					if(nRunningGrabbers < y.SimultaneousBroadcast)
					{
						return true;
					}
				}
			}
			catch(Exception)
			{
				// y == null probably
			}
			return false;
		}
		public NetHandler NetHandler { get { return _netHandler; } }
		public DateTime LastPingReply { get { return _lastPingReply; } }
		public IPEndPoint ExternalIP
		{
			get { return _externalIP; }
			set { _externalIP = value; }
		}
		
		public Settings Settings { get { return _settings; } }
		public Version Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version;
			}
		}
		
		public GrabControl.eState State
		{
			get
			{
				if(_state == null)
				{
					return eState.sDisconnected;
				}
				return _state.State;
			}
		}
		public ClientSettings ClientSettings { get { return _settings.ClientSettings; } }
			
		#endregion
	}
}
