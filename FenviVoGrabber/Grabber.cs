/*
 * Drives one Windows Media Encoder instance that captures audio and a chosen video device, pushes
 * the stream to a media server publishing point, and can also archive it to a .wmv file. Callers
 * queue start and stop requests through Start, Stop and UnInit. A dispatcher thread created in
 * Init drains that queue and runs DoStart and DoStop one at a time, in queue order. Encoder
 * callbacks update the grabber state and pass each change or error to subscribers through
 * NotifyStateEventListeners. Static helpers list usable encoder profiles and capture devices, and
 * each helper uses a temporary encoder of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using FenviVo.Common;
using FenviVo.Threading;
using FenviVo.Generic;
using WMEncoderLib;

namespace FenviVo.Grabber
{
    public class Grabber
    {
		/// <summary>
		/// Queue message for the dispatcher thread; its ID is one of the two request codes below.
		/// </summary>
		private class DispatcherThreadMessage : ThreadMessage
		{
			public const uint TM_START = 1001;
			public const uint TM_STOP = 1002;
			
			private IntPtr	m_param = IntPtr.Zero;
		
			public DispatcherThreadMessage(uint id) : base(id){}
			public DispatcherThreadMessage(uint id, IntPtr param) : base(id)
			{
				m_param = param;
			}
			public IntPtr Param{get{return m_param;}}
		}

		#region windows media encoder error codes
		/// <summary>
		/// HRESULTs that OnError turns into readable messages, declared as long so they can match
		/// the unsigned value of an error code.
		/// </summary>
		private const long NS_E_BAD_MARKIN = 3222084440;
        private const long NS_E_BAD_MARKOUT = 3222084441;
        private const long NS_E_VIDEODEVICE_BUSY = 3222084452;
        private const long NS_E_VIDEODRIVER_UNSTABLE = 3222084456;
        private const long NS_E_VIDCAPSTARTFAILED = 3222084457;
        private const long NS_E_VIDCAPCREATEWINDOW = 3222084461;
        private const long NS_E_INVALIDCALL_WHILE_ARCHIVAL_RUNNING = 3222084468;
        private const long NS_E_ARCHIVE_FILENAME_NOTSET = 3222084473;
        private const long NS_E_INVALIDCALL_WHILE_ENCODER_STOPPED = 3222084479;
        private const long NS_E_INVALID_INPUTFPS = 3222084481;
        private const long NS_E_NO_DATAVIEW_SUPPORT = 3222084482;
        private const long NS_E_CODEC_UNAVAILABLE = 3222084483;
        private const long NS_E_UNEXPECTED_DISPLAY_SETTINGS = 3222084488;
		#endregion

		/// <summary>
		/// Identifies this grabber instance for its whole life, unlike _profile.Guid, which is
		/// replaced on each start and cleared on stop or error.
		/// </summary>
		private Guid						_guid;
		/// <summary>
		/// Cleared at the beginning of each DoStart; set again by a caught start exception or by an
		/// encoder error.
		/// </summary>
		private string						_lastErrorDescription;
		private WMEncoder					_encoder;
		private GrabberProfile				_profile;
		/// <summary>
		/// Video source of the current run's source group, replaced each time DoStart builds a new
		/// group.
		/// </summary>
		private IWMEncVideoSource2			_videoSrc;
		private GrabberStateEventHandler	m_StateEventHandler;
		/// <summary>
		/// Written by the encoder callbacks and by NotifyStateEventListeners; read by DoStart and
		/// DoStop on the dispatcher thread.
		/// </summary>
		private eGrabberState				_state;
		
		/// <summary>
		/// Dispatcher thread; all encoder start and stop work runs on it, one request at a time.
		/// </summary>
		private Thread						m_thrdDispatcher;
		private ThreadQueue					m_ThreadQueue;

		/// <summary>
		/// Makes the grabber's own encoder and listens to it; the grabber starts idle.
		/// </summary>
		public Grabber(GrabberProfile profile)
		{
			_profile = profile;
			_guid = Guid.NewGuid();
			_state = eGrabberState.sIdle;
			_lastErrorDescription = "";
			_encoder = new WMEncoderClass();
			_encoder.OnStateChange += new WMEncoderStateChangeHandler(OnStateChange);
			_encoder.OnError += new WMEncoderErrorHandler(OnError);
			_encoder.OnClientConnect += new WMEncoderClientConnectHandler(OnClientConnect);
		}
		
		public event GrabberStateEventHandler StateEventHandler
		{
			// Synchronized takes a lock on this instance, so concurrent adds and removes of
			// handlers do not interfere with each other.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_StateEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					m_StateEventHandler -= value;
			}
		}

		/// <summary>
		/// Only logs the connecting client and protocol; the grabber state does not change.
		/// </summary>
		private void OnClientConnect(WMENC_BROADCAST_PROTOCOL protocol, string sIPAddr)
		{
			Logger.WriteLog(string.Format("grabber {0}: client {1} connected on {2}", 
				_profile.Grabber, sIPAddr, protocol));
		}

		/// <summary>
		/// Must run once before any Start, Stop or UnInit call, because each of them enqueues onto
		/// the queue created here.
		/// </summary>
		public void Init()
		{
			m_thrdDispatcher = new Thread(new ThreadStart(this.DispatcherThreadProc));
			m_ThreadQueue = new ThreadQueue(m_thrdDispatcher);
			m_thrdDispatcher.Start();
		}

		/// <summary>
		/// The stop request is queued ahead of TM_QUIT, so the dispatcher handles it before
		/// the Join below returns.
		/// </summary>
		public void UnInit()
		{
			Stop();
						
			m_ThreadQueue.Enqueue(new ThreadMessage(ThreadMessage.TM_QUIT));
			try{
				m_thrdDispatcher.Join();
			}catch(Exception e){Logger.WriteLog(e.Message, Logger.LL_ERROR); Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);}
			m_thrdDispatcher = null;
		}

		private void DispatcherThreadProc()
		{
			ThreadMessage msg = null;
			// Loops until Dequeue returns false, which ends the thread; message IDs other than
			// start and stop are ignored.
			while(m_ThreadQueue.Dequeue(out msg))
			{
				switch(msg.ID)
				{
					case DispatcherThreadMessage.TM_START: 
						DoStart(); 
						break;
					case DispatcherThreadMessage.TM_STOP: 
						DoStop(); 
						break;
					default: break;
				}
			}
		}

		public void Start()
		{
			//need to stop first otherwise unstable error occurs
			m_ThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_STOP));
			// The queue is served in order, so DoStop always runs before DoStart for this request;
			// DoStart then proceeds only if _state is already sIdle when it runs.
			m_ThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_START));
		}

		public void Stop()
		{
			m_ThreadQueue.Enqueue(new DispatcherThreadMessage(DispatcherThreadMessage.TM_STOP));
		}

		/// <summary>
		/// Does nothing and returns false unless the state is sIdle or no profile is set; state
		/// updates arrive later through OnStateChange.
		/// </summary>
		private bool DoStart()
		{
			bool success = false;
			
			_lastErrorDescription = "";

			// can only be in stopped state
			if( eGrabberState.sIdle == _state )
			{
				try
				{
					if(_profile != null)
					{
						// The source group is named after the profile Guid as it is at this point,
						// before a new Guid is made further down.
						IWMEncSourceGroupCollection theSrcGrpColl = _encoder.SourceGroupCollection;
						IWMEncSourceGroup theSrcGrp = theSrcGrpColl.Add(_profile.Guid.ToString().ToUpper());

						// Audio always comes from the default audio device; video comes from the
						// device named in the profile.
						IWMEncSource	audioSrc = theSrcGrp.AddSource(WMENC_SOURCE_TYPE.WMENC_AUDIO);
						_videoSrc = (IWMEncVideoSource2)theSrcGrp.AddSource(WMENC_SOURCE_TYPE.WMENC_VIDEO);
						
						audioSrc.SetInput("Default_Audio_Device", "Device", "");
						_videoSrc.SetInput(_profile.Grabber, "Device", "");

						IWMEncProfileCollection theCollection = _encoder.ProfileCollection;
						// Picks the first encoder profile whose name exactly equals the stored
						// profile name; if none matches, the group's profile is left unset.
						for (int i = 0; i < theCollection.Count; i++)
						{
							IWMEncProfile theProfile = theCollection.Item(i);
							if(theProfile.Name.Equals(_profile.EncoderProfile.Value))
							{
								theSrcGrp.Profile = theProfile;
								break;
							}
						}
						
						IWMEncBroadcast encBroadcast = _encoder.Broadcast;
						// A new HTTP port is drawn on every start.
						encBroadcast.set_PortNumber(WMENC_BROADCAST_PROTOCOL.WMENC_PROTOCOL_HTTP, GenerateRandomPort());

						if (_profile.SaveCapture)
						{
							DateTime theNow = System.DateTime.Now;
							// Builds alias---year-day-month--hour-minute-second. Each part after
							// the year is padded to width two with spaces, and the Replace below
							// turns those spaces into zeros, so a minute of 7 becomes 07. Any
							// spaces inside the alias also become zeros.
							string sNow = string.Format("{0}---{1}-{2, 2:G}-{3, 2:G}--{4, 2:G}-{5, 2:G}-{6, 2:G}", _profile.Alias, 
										theNow.Year, theNow.Day, theNow.Month, theNow.Hour, theNow.Minute, theNow.Second);
							sNow = sNow.Replace(" ", "0");

							// An empty CaptureDir means the process's current directory; the file
							// name is joined to it with a backslash and given a .wmv extension.
							_encoder.File.LocalFileName = string.Format(@"{0}\{1}.wmv", _profile.CaptureDir.Equals("") ? 
								System.IO.Directory.GetCurrentDirectory() : _profile.CaptureDir, sNow);
						}

						IWMEncPushDistribution tPush = (IWMEncPushDistribution)_encoder.Broadcast;
						tPush.AutoRemovePublishingPoint = true;
						// A fresh Guid for each run names the publishing point; OnStateChange
						// reports it when running begins, and GrabberProfile.PublishingPoint
						// builds the stream URL from it.
						_profile.Guid = Guid.NewGuid();
						_profile.MediaServer = new MediaServer();
						// The push server address is taken as host:port from the last entry in the
						// new MediaServer's IP list.
						tPush.ServerName = _profile.MediaServer.IP[_profile.MediaServer.IP.Length - 1].Address.ToString() + ":" + 
							_profile.MediaServer.IP[_profile.MediaServer.IP.Length - 1].Port.ToString();
						tPush.PublishingPoint = _profile.Guid.ToString().ToUpper();

						_encoder.Start();

						// Reached only when every step above returned without throwing.
						success = true;
					}
				}
				catch(Exception se)
				{
					if(_profile != null)
					{
						// Clearing the Guid makes PublishingPoint return an empty string.
						_profile.Guid = Guid.Empty;
					}
					_lastErrorDescription = se.Message;
					Logger.WriteLog(
						string.Format("exception \"{0}\" in {1}", se.Message, _profile.Grabber), 
						Logger.LL_ERROR);
			
					// Listeners receive the exception text as the message of the error
					// notification.
					NotifyStateEventListeners(
						new GrabberStateEventArgs(eGrabberState.sError, 
						se.Message));
				}
			}

			return success;
		}

		private void DoStop()
		{
			// The Guid is cleared even when the grabber is already idle, so PublishingPoint is
			// empty after every stop request.
			if(_profile != null)
			{
				_profile.Guid = Guid.Empty;
			}
			// The encoder is stopped and reset only when not idle, and any failure there is
			// swallowed; the resulting state changes arrive through OnStateChange.
			if( eGrabberState.sIdle != _state)
			{
				try
				{
					if(_encoder != null)
					{
						_encoder.Stop();
						_encoder.Reset();
					}
				}
				catch(Exception){}
			}
		}

		public GrabberProfile Profile
		{
			get{return _profile;}
			set{_profile = value;}
		}

		/// <summary>
		/// Maps each encoder state to a grabber state and passes it on; a state not listed keeps
		/// the previous _state but still triggers a notification.
		/// </summary>
		private void OnStateChange(WMENC_ENCODER_STATE e)
		{
			string sGuid = "";

			switch( e )
			{
				case WMENC_ENCODER_STATE.WMENC_ENCODER_END_PREPROCESS:
				{
					_state = eGrabberState.sPreprocess;
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED:
				{
					_state = eGrabberState.sPaused;
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSING:
				{
					_state = eGrabberState.sPausing;
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING:
				{
					_state = eGrabberState.sRunning;
					// Only the running notification carries the upper-case publishing point Guid
					// as its message; every other state sends an empty string.
					sGuid = _profile.Guid.ToString().ToUpper();
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING:
				{
					_state = eGrabberState.sStarting;
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED:
				{
					_state = eGrabberState.sIdle;
					try
					{
						// Reset failures are ignored so that listeners still learn the grabber is
						// idle.
						_encoder.Reset();
					}catch(Exception){}
					break;
				}
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING:
				{
					_state = eGrabberState.sStopping;
					break;
				}
			}

			NotifyStateEventListeners(new GrabberStateEventArgs(_state, sGuid));
		}

		/// <summary>
		/// Builds a message for known encoder HRESULTs. Unknown codes are logged and stored in
		/// LastErrorDescription but not sent to listeners, so they leave _state unchanged.
		/// </summary>
		private void OnError(int hResult)
		{
			string sMessage = "";
			bool	notifyUI = true;

			// The int is reinterpreted as unsigned before widening, so a negative HRESULT can
			// match the positive constants above.
			switch((long)(uint)hResult)
			{
				case NS_E_BAD_MARKIN: 
					sMessage = "The starting time must be greater than zero and less than the ending time.";
					break;
				case NS_E_BAD_MARKOUT: 
					sMessage = "The ending time must be greater than the starting time and less than the file duration.";
					break;
				case NS_E_VIDEODEVICE_BUSY: 
					sMessage = "The video capture device is in use and cannot be opened."; 
					break;
				case NS_E_VIDEODRIVER_UNSTABLE: 
					sMessage = "The video capture driver returned an unrecoverable error."; 
					break;
				case NS_E_VIDCAPSTARTFAILED: 
					sMessage = "The video capture device did not start."; 
					break;
				case NS_E_VIDCAPCREATEWINDOW: 
					sMessage = "The video capture window was not created."; 
					break;
				case NS_E_INVALIDCALL_WHILE_ARCHIVAL_RUNNING: 
					sMessage = "The specified operation is not allowed when the file is being archived."; 
					break;
				case NS_E_ARCHIVE_FILENAME_NOTSET: 
					sMessage = "The archive file name is not properly specified."; 
					break;
				case NS_E_INVALIDCALL_WHILE_ENCODER_STOPPED: 
					sMessage = "The specified operation is not allowed when the encoder engine is not running."; 
					break;
				case NS_E_INVALID_INPUTFPS: 
					sMessage = "Inverse telecine cannot be specified when the frame rate does not equal 30 frames per second."; 
					break;
				case NS_E_NO_DATAVIEW_SUPPORT: 
					sMessage = "Internal problems are preventing the preview or postview."; 
					break;
				case NS_E_CODEC_UNAVAILABLE: 
					sMessage = "One or more required codecs cannot be found."; 
					break;
				case NS_E_UNEXPECTED_DISPLAY_SETTINGS: 
					sMessage = "The display size or color setting has changed since the encoding session was defined."; 
					break;
				default: 
					sMessage = "no description"; 
					notifyUI = false;
					break;
			}
			if(_profile != null)
			{
				_profile.Guid = Guid.Empty;
			}
			// Stored as the signed decimal code followed by the message in parentheses.
			_lastErrorDescription = string.Format("{0} ({1})", hResult, sMessage);
			Logger.WriteLog(
				string.Format("error {0} ({1}) in {2}", hResult, sMessage, _profile.Grabber), 
				Logger.LL_ERROR);
			if (notifyUI)
			{
				NotifyStateEventListeners(
					new GrabberStateEventArgs(eGrabberState.sError, 
					sMessage));
			}
		}

		/// <summary>
		/// Every notification overwrites _state, including Error, so DoStart will refuse until a
		/// sIdle state arrives.
		/// </summary>
		private void NotifyStateEventListeners(GrabberStateEventArgs e)
		{
			_state = e.State;
			
			Logger.WriteLog(
				string.Format("grabber {0}: {1}", _profile.Grabber, e));

			// read once: a handler may be removed on another thread meanwhile
			GrabberStateEventHandler stateEventHandler = m_StateEventHandler;
			if (null != stateEventHandler)
			{
				stateEventHandler(this, e);
			}
		}

		/// <summary>
		/// enumerate the encoder profiles that the Windows Media Encoder allows.
		/// these profiles can then be further combined with the profiles from XML 
		/// profile definitions
		/// </summary>
		/// <returns>a list of encoder profiles supported by the encoder</returns>
		public static System.Collections.SortedList EnumerateProfiles()
		{
			// A temporary encoder, used only to read its profile list.
			WMEncoder theEncoder = new WMEncoderClass();
			SortedList theProfs = new SortedList();
			IWMEncProfileCollection collection = theEncoder.ProfileCollection;
			foreach (IWMEncProfile prof in collection)
			{
				// Keeps only names containing "Video" whose bitrate parses to 1 through 199. The
				// first profile seen at each bitrate wins, and the SortedList orders the results
				// by bitrate.
				int pos = prof.Name.IndexOf("Video");
				if(pos >= 0)
				{
					int bitRate = ExtractProfileBitrate(prof.Name);
					if(bitRate > 0 && bitRate < 200 && !theProfs.Contains(bitRate))
					{
						System.Console.WriteLine(string.Format("{0}: {1}", bitRate, prof.Name));
						theProfs.Add(bitRate, prof.Name);
					}
				}
			}
			theEncoder = null;
			System.GC.Collect();
			return theProfs;
		}

		/// <summary>
		/// Returns the number from the single "(N Kbps" in a profile name, or -1 when there is no
		/// such text, when there is more than one, or when the number does not parse as an int.
		/// </summary>
		public static int ExtractProfileBitrate(string profile)
		{
			int bitRate = -1;

			try
			{
				// For a name ending in "(100 Kbps)" the match is "(100 Kbps", which the two
				// Substring calls below trim to "100".
				System.Text.RegularExpressions.Regex theRegex = new System.Text.RegularExpressions.Regex(@"\((\d)+ Kbps");
				System.Text.RegularExpressions.MatchCollection matches = theRegex.Matches(profile);
				if(matches.Count == 1)
				{
					foreach (System.Text.RegularExpressions.Match m in matches)
					{
						string value = m.Value;

						if (!value.StartsWith("(") || !value.EndsWith(" Kbps"))
						{
							break;
						}
						
						value = value.Substring(1);
						value = value.Substring(0, value.IndexOf(" Kbps"));
						bitRate = Int32.Parse(value);
						break;
					}
				}
			}catch(Exception e){Logger.WriteLog(e.Message, Logger.LL_ERROR); Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);}
			return bitRate;
		}

		/// <summary>
		/// enumerate the available grab devices on the system
		/// </summary>
		/// <returns>a list of devices that can be passed to grabber as grab input</returns>
		public static System.Collections.ArrayList EnumerateDevices()
		{
			// Lists video device names from DEVICE source plugins that report resources, leaving
			// out the default video device entry.
			WMEncoder theEncoder = new WMEncoderClass();
			System.Collections.ArrayList theDevs = new System.Collections.ArrayList();
			IWMEncPluginInfoManager manager = theEncoder.SourcePluginInfoManager;
			foreach ( IWMEncPluginInfo plugin in manager )
			{
				if( plugin.SchemeType == "DEVICE" && plugin.Resources )
				{
					for(int i = 0; i < plugin.Count; i++ )
					{
						if(plugin.MediaType == WMENC_SOURCE_TYPE.WMENC_VIDEO 
							&& !plugin.Item(i).Equals("Default_Video_Device"))
						{
							theDevs.Add(plugin.Item(i));
						}
					}
				}
			}
            theEncoder = null;
            System.GC.Collect();
			return theDevs;
		}

		public string LastErrorDescription
		{
			get{return _lastErrorDescription;}
		}

		public eGrabberState State{get{return _state;}}
		public Guid Guid{get{return _guid;}}

		private int GenerateRandomPort()
		{
			// Next excludes its upper bound, so the port falls between 1024 and 64999.
			Random rand = new Random(System.DateTime.Now.Millisecond);
			return rand.Next(1024, 65000);
		}
	}
}
