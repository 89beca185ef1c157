/*
 * Loads client timing and support settings from an XML document at a URL and falls back to
 * built-in values. Both constructors run Resolve at once, so the properties are ready as soon as
 * the object exists, and a null or empty url keeps the default address. The values are read-only
 * afterwards and are never reloaded.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class ClientSettings
	{
		#region Constructors
		public ClientSettings(string url)
		{
			if(url != null && !url.Equals(""))
				_url = url;
			Resolve();
		}

		public ClientSettings()
		{
			Resolve();
		}
		#endregion

		#region Internal settings calculation
		/// <summary>
		/// Reads the four values in order, passing the same fallbacks as the field initializers; if
		/// loading or reading throws, the error is logged and false is returned, fields assigned
		/// before the failure keep their new values, and the rest keep their defaults.
		/// </summary>
		protected bool Resolve()
		{
			bool res = false;
			try
			{
				XmlDocument doc = new XmlDocument();
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				using(XmlReader reader = XmlReader.Create(_url, readerSettings))
					doc.Load(reader);
				_serverAbsenceTimeout = Util.GetXmlNodeData(doc.DocumentElement, NODE_SERVER_ABSENCE_TIMEOUT, 9 * 1000);
				_pingFreq			  = Util.GetXmlNodeData(doc.DocumentElement, NODE_PING_FREQ, 2 * 1000);
				_supportEmail		  = Util.GetXmlNodeData(doc.DocumentElement, NODE_SUPPORT_EMAIL, "support@camservice.example");
				_helpUrl			  = Util.GetXmlNodeData(doc.DocumentElement, NODE_HELP_URL, "http://www.camservice.example/help/grabber.html");
				Console.WriteLine(string.Format("Client Settings resolver: resolved - ping_freq: {0}, absence_timeout: {1}, support_email: {2}, help_url: {3}",
					_pingFreq, _serverAbsenceTimeout, _supportEmail, _helpUrl));

				res = true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
			}
			return res;
		}

		#endregion

		#region Internal fields

		protected const string NODE_SETTINGS				= "settings";
		protected const string NODE_PING_FREQ				= "ping_freq";
		protected const string NODE_SERVER_ABSENCE_TIMEOUT	= "server_absence_timeout";
		protected const string NODE_SUPPORT_EMAIL			= "support_email";
		protected const string NODE_HELP_URL				= "help_url";

		protected string _url					= "http://www.camservice.example/sys/client_settings.xml";
		/// <summary>
		/// These defaults of 9000 and 2000 stay in force when the document can't be read.
		/// </summary>
		protected int _serverAbsenceTimeout		= 9 * 1000;
		protected int _pingFreq					= 2 * 1000;
		protected string _supportEmail			= "support@camservice.example";
		protected string _helpUrl				= "http://www.camservice.example/help/grabber.html";

		#endregion

		#region Public properties
		public int ServerAbsenceTimeout
		{
			get{return _serverAbsenceTimeout;}
		}

		public int PingFreq
		{
			get{return _pingFreq;}
		}

		public string SupportEmail
		{
			get{return _supportEmail;}
		}

		public string HelpUrl
		{
			get{return _helpUrl;}
		}
		#endregion
	}
}
