// STAND-IN for Windows Media Encoder's interop library (WMEncoderLib), which is a Windows-only
// device host and can't be had here. It holds only the types and members that Grabber.cs uses.
// Its capture devices and encoder profile names come from the environment, ';'-separated:
// WMENC_DEVICES (e.g. "Cam A;Cam B") and WMENC_PROFILES (e.g. "Video for LAN (56 Kbps)").
// Start() raises STARTING then RUNNING, Stop() raises STOPPING then STOPPED, through the events.
// Nothing is captured, encoded or pushed to a server.
using System;
using System.Collections;

namespace WMEncoderLib
{
	public enum WMENC_SOURCE_TYPE { WMENC_AUDIO = 1, WMENC_VIDEO = 2 }
	public enum WMENC_BROADCAST_PROTOCOL { WMENC_PROTOCOL_HTTP = 1 }
	public enum WMENC_ENCODER_STATE
	{
		WMENC_ENCODER_STARTING = 1, WMENC_ENCODER_RUNNING, WMENC_ENCODER_PAUSED, WMENC_ENCODER_STOPPING,
		WMENC_ENCODER_STOPPED, WMENC_ENCODER_END_PREPROCESS, WMENC_ENCODER_PAUSING
	}

	public delegate void WMEncoderStateChangeHandler(WMENC_ENCODER_STATE state);
	public delegate void WMEncoderErrorHandler(int hResult);
	public delegate void WMEncoderClientConnectHandler(WMENC_BROADCAST_PROTOCOL protocol, string info);

	public interface IWMEncProfile { string Name { get; } }
	public interface IWMEncProfileCollection : IEnumerable { int Count { get; } IWMEncProfile Item(int index); }
	public interface IWMEncSource { void SetInput(string input, string scheme, string initData); }
	public interface IWMEncVideoSource2 : IWMEncSource {}
	public interface IWMEncSourceGroup { IWMEncSource AddSource(WMENC_SOURCE_TYPE type); IWMEncProfile Profile { set; } }
	public interface IWMEncSourceGroupCollection { IWMEncSourceGroup Add(string name); }
	public interface IWMEncBroadcast { void set_PortNumber(WMENC_BROADCAST_PROTOCOL protocol, int port); }
	public interface IWMEncPushDistribution { bool AutoRemovePublishingPoint { set; } string ServerName { set; } string PublishingPoint { set; } }
	public interface IWMEncFile { string LocalFileName { get; set; } }
	public interface IWMEncPluginInfo
	{
		string SchemeType { get; }
		bool Resources { get; }
		int Count { get; }
		WMENC_SOURCE_TYPE MediaType { get; }
		string Item(int index);
	}
	public interface IWMEncPluginInfoManager : IEnumerable {}

	public interface WMEncoder
	{
		event WMEncoderStateChangeHandler OnStateChange;
		event WMEncoderErrorHandler OnError;
		event WMEncoderClientConnectHandler OnClientConnect;
		IWMEncSourceGroupCollection SourceGroupCollection { get; }
		IWMEncProfileCollection ProfileCollection { get; }
		IWMEncBroadcast Broadcast { get; }
		IWMEncFile File { get; }
		IWMEncPluginInfoManager SourcePluginInfoManager { get; }
		void Start();
		void Stop();
		void Reset();
	}

	public class WMEncoderClass : WMEncoder, IWMEncSourceGroupCollection, IWMEncBroadcast, IWMEncPushDistribution, IWMEncFile
	{
		private class Profile : IWMEncProfile
		{
			private string _name;
			public Profile(string name) { _name = name; }
			public string Name { get { return _name; } }
		}

		private class Profiles : IWMEncProfileCollection
		{
			private ArrayList _items = new ArrayList();
			public Profiles(string[] names) { foreach(string n in names) _items.Add(new Profile(n)); }
			public int Count { get { return _items.Count; } }
			public IWMEncProfile Item(int index) { return (IWMEncProfile)_items[index]; }
			public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
		}

		/// <summary>
		/// The one video device plug-in, which is also the list of plug-ins that holds it.
		/// </summary>
		private class DevicePlugin : IWMEncPluginInfo, IWMEncPluginInfoManager
		{
			private string[] _devices;
			public DevicePlugin(string[] devices) { _devices = devices; }
			public string SchemeType { get { return "DEVICE"; } }
			public bool Resources { get { return true; } }
			public int Count { get { return _devices.Length; } }
			public WMENC_SOURCE_TYPE MediaType { get { return WMENC_SOURCE_TYPE.WMENC_VIDEO; } }
			public string Item(int index) { return _devices[index]; }
			public IEnumerator GetEnumerator() { return new object[] {this}.GetEnumerator(); }
		}

		private class Source : IWMEncVideoSource2
		{
			public string Input = "";
			/// <summary>
			/// Only the input name is kept; the scheme and init data are ignored in this stub,
			/// whereas Windows Media Encoder uses the scheme, such as DEVICE, to choose the source
			/// plug-in.
			/// </summary>
			public void SetInput(string input, string scheme, string initData) { Input = input; }
		}

		private class SourceGroup : IWMEncSourceGroup
		{
			public Source Video = null;
			public IWMEncSource AddSource(WMENC_SOURCE_TYPE type)
			{
				Source s = new Source();
				if(type == WMENC_SOURCE_TYPE.WMENC_VIDEO)
					Video = s;
				return s;
			}
			/// <summary>
			/// The assigned profile is dropped in this stub, whereas Windows Media Encoder applies
			/// it to the source group's encoding.
			/// </summary>
			public IWMEncProfile Profile { set {} }
		}

		public event WMEncoderStateChangeHandler OnStateChange;
		public event WMEncoderErrorHandler OnError;
		public event WMEncoderClientConnectHandler OnClientConnect;

		private ArrayList _groups = new ArrayList();
		private string[] _devices = Split("WMENC_DEVICES");

		private static string[] Split(string variable)
		{
			return (Environment.GetEnvironmentVariable(variable) ?? "").Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
		}

		private void Raise(WMENC_ENCODER_STATE state)
		{
			if(OnStateChange != null)
				OnStateChange(state);
		}

		/// <summary>
		/// Fails unless a source group's video input is one of the devices.
		/// </summary>
		public void Start()
		{
			bool found = false;
			foreach(SourceGroup g in _groups)
				found |= g.Video != null && Array.IndexOf(_devices, g.Video.Input) >= 0;
			if(!found)
				throw new InvalidOperationException("No video capture device is set as the input.");
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING);
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING);
		}

		public void Stop()
		{
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING);
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED);
		}

		public void Reset()
		{
			_groups.Clear();
		}

		public IWMEncSourceGroupCollection SourceGroupCollection { get { return this; } }
		public IWMEncProfileCollection ProfileCollection { get { return new Profiles(Split("WMENC_PROFILES")); } }
		public IWMEncBroadcast Broadcast { get { return this; } }
		public IWMEncFile File { get { return this; } }
		public IWMEncPluginInfoManager SourcePluginInfoManager { get { return new DevicePlugin(_devices); } }

		public IWMEncSourceGroup Add(string name)
		{
			SourceGroup g = new SourceGroup();
			_groups.Add(g);
			return g;
		}

		/// <summary>
		/// The port is ignored in this stub, whereas the real broadcast object sets the port the
		/// encoder serves on for that protocol.
		/// </summary>
		public void set_PortNumber(WMENC_BROADCAST_PROTOCOL protocol, int port) {}
		/// <summary>
		/// These three push settings are discarded in this stub, whereas the encoder uses them to
		/// reach the publishing point.
		/// </summary>
		public bool AutoRemovePublishingPoint { set {} }
		public string ServerName { set {} }
		public string PublishingPoint { set {} }
		public string LocalFileName { get; set; }
	}
}
