/*
 * Holds the settings of one grabber: the capture device, the encoder profile name, archive options
 * and schedule fields. It also holds the media server and Guid that Grabber fills in on each
 * start.
 */
using System;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Summary description for GrabberProfile.
	/// </summary>
	public class GrabberProfile
	{
		private string					_alias;
		private KeyValue				_encoderProfile;
		private string					_grabber;
		private bool					_saveCapture;
		private string					_captureDir;
		/// <summary>
		/// On, Off and AlwaysOn are not set by the constructor and are not written by
		/// GrabberProfileDatabase.
		/// </summary>
		private DateTime				_on;
		private DateTime				_off;
		private MediaServer				_mediaServer;
		/// <summary>
		/// Stays Guid.Empty until a start assigns one.
		/// </summary>
		private Guid					_guid;
		private bool					_alwaysOn;

		public GrabberProfile(string alias, KeyValue encoderProfile, bool saveCapture, string captureDir, string grabber)
		{
			_alias = alias;
			_encoderProfile = encoderProfile;
			_saveCapture = saveCapture;
			_captureDir = captureDir;
			_grabber = grabber;
		}
		
		public string Alias
		{
			get{return _alias;}
			// Null or empty values are ignored and the current alias is kept.
			set{if(value != null && !value.Equals("")) _alias = value;}
		}

		public KeyValue EncoderProfile
		{
			get{return _encoderProfile;}
			set{_encoderProfile = value;}
		}

		public DateTime Off
		{
			get{return _off;}
			set{_off = value;}
		}

		public DateTime On
		{
			get{return _on;}
			set{_on = value;}
		}

		public bool AlwaysOn
		{
			get{return _alwaysOn;}
			set{_alwaysOn = value;}
		}

		public MediaServer MediaServer
		{
			get{return _mediaServer;}
			set{_mediaServer = value;}
		}

		public string Grabber
		{
			get{return _grabber;}
			set{_grabber = value;}
		}

		public string CaptureDir
		{
			get{return _captureDir;}
			set{_captureDir = value;}
		}
		
		public bool SaveCapture
		{
			get{return _saveCapture;}
			set{_saveCapture = value;}
		}

		public Guid Guid
		{
			get{return _guid;}
			set{_guid = value;}
		}

		/// <summary>
		/// Empty unless a server with at least one IP exists and the Guid is set; the Guid is
		/// cleared on stop or error, so this names the fenvivo only.
		/// </summary>
		public string PublishingPoint
		{
			get
			{
				if(_mediaServer != null
					&& _mediaServer.IP != null
					&& _mediaServer.IP.Length > 0
					&& !_guid.Equals(Guid.Empty))
				{
					return "mms://" + _mediaServer.IP[_mediaServer.IP.Length-1].ToString() + "/" + _guid.ToString().ToUpper();
				}
				return "";
			}
		}

		
	}
}
