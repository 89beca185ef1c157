/*
 * Carries the reported status of one grabber: its endpoint, host, alias, executable, encoder
 * profile, publishing point, on and off strings, always-on and capture flags, state, Guid and an
 * optional error text. Guid and ErrorDescription can only be set through a constructor, while the
 * other values can be changed later through setters.
 */
using System;
using System.Net;

namespace FenviVo.Common
{
	public class GrabberStatus
	{
		public GrabberStatus(IPEndPoint ip, string host, string alias, string grabber, string encoderProfile, 
			string publishingPoint, string On, string Off, bool AlwaysOn, eGrabberState state, Guid guid, bool capture)
		{
			_ip = ip;
			_host = host;
			_alias = alias;
			_grabber = grabber;
			_encoderProfile = encoderProfile;
			_publishingPoint = publishingPoint;
			_on = On;
			_off = Off;
			_alwaysOn = AlwaysOn;
			_state = state;
			_guid = guid;
			_capture = capture;
		}

		/// <summary>
		/// Same as the first constructor, but it also records an error description, which otherwise
		/// stays empty.
		/// </summary>
		public GrabberStatus(IPEndPoint ip, string host, string alias, string grabber, string encoderProfile, 
			string publishingPoint, string On, string Off, bool AlwaysOn, eGrabberState state, Guid guid, bool capture, string errorDescription)
		{
			_ip = ip;
			_host = host;
			_alias = alias;
			_grabber = grabber;
			_encoderProfile = encoderProfile;
			_publishingPoint = publishingPoint;
			_on = On;
			_off = Off;
			_alwaysOn = AlwaysOn;
			_state = state;
			_guid = guid;
			_capture = capture;
			_errorDescription = errorDescription;
		}

		/// <summary>
		/// Leaves every field at its initializer: state sIdle, AlwaysOn true, Capture false,
		/// Guid.Empty and a null IP.
		/// </summary>
		public GrabberStatus()
		{
		}

		private IPEndPoint _ip	= null;
		private string _host			= "";
		private string _alias			= "";
		private string _grabber			= "";
		private string _encoderProfile	= "";
		private string _publishingPoint	= "";
		private string _on		= "";
		private string _off		= "";

		private bool _alwaysOn			= true;

		private bool _capture			= false;

		private eGrabberState _state	= eGrabberState.sIdle;
		private Guid _guid				= Guid.Empty;

		private string _errorDescription = "";

		public string Host
		{
			// Null or empty values are ignored, so once set the host can't be cleared.
			set{if(value != null && !value.Equals("")){_host = value;}}
			get{return _host;}
		}

		public IPEndPoint IP
		{
			// A null endpoint is ignored and the previous one is kept.
			set{if(value != null){_ip = value;}}
			get{return _ip;}
		}

		/// <summary>
		/// Grabber name
		/// </summary>
		public string Alias
		{
			// Same rule as Host: a null or empty value keeps the current alias.
			set{if(value != null && !value.Equals("")){_alias = value;}}
			get{return _alias;}
		}

		/// <summary>
		/// Encoder profile name
		/// </summary>
		public string EncoderProfile
		{
			set{_encoderProfile = value;}
			get{return _encoderProfile;}
		}

		public string Off
		{
			// On and Off are stored as given, with no parsing or checking.
			set{_off = value;}
			get{return _off;}
		}

		public string On
		{
			set{_on = value;}
			get{return _on;}
		}

		public bool AlwaysOn
		{
			set{_alwaysOn = value;}
			get{return _alwaysOn;}
		}

		public bool Capture
		{
			set{_capture = value;}
			get{return _capture;}
		}

		/// <summary>
		/// Grabber state
		/// </summary>
		public eGrabberState State
		{
			set{_state = value;}
			get{return _state;}
		}

		/// <summary>
		/// Publishing point
		/// </summary>
		public string PublishingPoint
		{
			set{_publishingPoint = value;}
			get{return _publishingPoint;}
		}

		/// <summary>
		/// Grabber executable
		/// </summary>
		public string Grabber
		{
			set{_grabber = value;}
			get{return _grabber;}
		}

		public Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		public string ErrorDescription
		{
			get{return _errorDescription;}
		}
	}
}
