/*
 * Holds the presence server's configuration (database connection string, two ports, handler pool
 * size, three client inactivity timeouts, minimum grabber version and notification options) and
 * keeps it in an XML file. Load parses the file into the fields through FromXmlNode, or writes the
 * current values when the file does not exist. Save rebuilds the whole document through ToXmlNode
 * and overwrites the file. Every setter and a successful Reinit set a modified flag, a successful
 * Save clears it, and the finalizer saves if changes are still unsaved.
 */
namespace FenviVo.Common
{
	using System;
	using FenviVo.Generic;

	public class PresenceServerSettings
	{
		/// <summary>
		/// Bit flags for NotificationType, combined with OR: started plus stopped is 0x0003.
		/// NOTIFICATION_ALL sets all 64 bits.
		/// </summary>
		public const ulong NOTIFICATION_NONE = 0x0000;
		public const ulong NOTIFICATION_SERVER_STARTED = 0x0001;
		public const ulong NOTIFICATION_SERVER_STOPPED = 0x0002;
		public const ulong NOTIFICATION_USER_ACCOUNT_CREATED = 0x0004;
		public const ulong NOTIFICATION_CRITICAL_ERROR = 0x0008;
		public const ulong NOTIFICATION_CLIENT_AUTHENTICATED = 0x0010;
		public const ulong NOTIFICATION_GRABBER_ACTIVATED = 0x0020;
		public const ulong NOTIFICATION_ALL = 0xFFFFFFFFFFFFFFFF;

		private string _fileName = "";
		/// <summary>
		/// Set by every setter and by Reinit; cleared only by a successful Save.
		/// </summary>
		private bool _isModified = false;
		private string _dbConnString = "";
		private ushort _presencePort = 15000;
		private ushort _dedicatedPort = 15001;
		private int _clientHandlerPoolSize = 10;
		private int _adminClientInactivityTimeout = 60000;
		private int _grabberClientInactivityTimeout = 7000;
		private int _webClientInactivityTimeout = 2000;
		private Version _minGrabberVersion = new Version(1,0);
		private string _notificationDestination = "";
		/// <summary>
		/// A new instance starts with every notification on, but FromXmlNode uses NOTIFICATION_NONE
		/// when the type element is missing.
		/// </summary>
		private ulong _notificationType = NOTIFICATION_ALL;

		public PresenceServerSettings(string file)
		{
			// A null or empty name selects presence_server.xml, a relative path resolved against
			// the current directory.
			_fileName = (null == file || file.Equals("")) ? "presence_server.xml" : file;
		}

		/// <summary>
		/// Writes unsaved changes when the object is finalized, which happens on the finalizer
		/// thread.
		/// </summary>
		~PresenceServerSettings()
		{
			if (_isModified)
				Save();
		}

		/// <summary>
		/// Parses settings from a string instead of the file and leaves the modified flag as it is.
		/// </summary>
		public bool LoadFromXml(string xml)
		{
			return this.FromXmlNode(xml);
		}

		/// <summary>
		/// Copies every value except the file name from another instance and marks this one
		/// modified. It returns false and copies nothing when settings is null or Equals reports it
		/// equal to this instance.
		/// </summary>
		public bool Reinit(PresenceServerSettings settings)
		{
			if ((null != settings) && (!this.Equals(settings)))
			{
				_dbConnString = settings.DBConnString;
				_presencePort = settings.PresencePort;
				_dedicatedPort = settings.DedicatedPort;
				_clientHandlerPoolSize = settings.ClientHandlerPoolSize;
				_adminClientInactivityTimeout = settings.AdminClientInactivityTimeout;
				_grabberClientInactivityTimeout = settings.GrabberClientInactivityTimeout;
				_webClientInactivityTimeout = settings.WebClientInactivityTimeout;
				_minGrabberVersion = settings.MinGrabberVersion;
				_notificationDestination = settings.NotificationDestination;
				_notificationType = settings.NotificationType;
				_isModified = true;
				return true;
			}
			return false;
		}

		public bool Load()
		{
			bool result = false;
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			// A missing file is created from the current field values, so Load then returns
			// whether that write succeeded.
			if (!System.IO.File.Exists(_fileName))
				result = this.Init();
			else 
			{
				try 
				{
					using(System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(_fileName))
					{
						reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
						xmlDoc.Load(reader);
					}
					// The loaded document is turned back into a string, and FromXmlNode parses it
					// again to read all the values.
					result = this.FromXmlNode(xmlDoc.InnerXml);
				} 
				catch (Exception e) 
				{
					// Read errors are logged, Load returns false and the fields keep their values.
					Logger.WriteLog(e.Message, Logger.LL_ERROR);
					Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
				}
			}
			return result;
		}

		public bool Save()
		{
			bool result = false;
			try 
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				// The root element matches the /presence_server prefix that FromXmlNode reads.
				doc.LoadXml("<presence_server></presence_server>");
				result = this.ToXmlNode(doc, doc.DocumentElement);
				if (result)
				{
					// XmlTextWriter creates or overwrites the file and writes it in UTF-8.
					using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(_fileName, System.Text.UTF8Encoding.UTF8))
					{
						doc.Save(writer);
					}
					// Cleared only after the file is written, so a failed Save leaves the changes
					// for the finalizer to try again.
					_isModified = false;
				}
				else
					result = false;
			} 
			catch (Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return result;
		}

		private bool FromXmlNode(string xml)
		{
			try
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				// With no resolver, external resources named in the XML are not fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(xml);

				// When an element is absent, each value falls back to the same default as its
				// field initializer, except the notification type. Values are assigned one by one,
				// so a failure partway through leaves the earlier fields updated while the method
				// returns false.
				_dbConnString = Util.GetXmlNodeData(xmlDoc, "/presence_server/db_conn_string", "");
				_presencePort = Util.GetXmlNodeData(xmlDoc, "/presence_server/presence_port", (ushort)15000);
				_dedicatedPort = Util.GetXmlNodeData(xmlDoc, "/presence_server/dedicated_port", (ushort)15001);
				_clientHandlerPoolSize = Util.GetXmlNodeData(xmlDoc, "/presence_server/client_handler_pool_size", 10);
				_adminClientInactivityTimeout = Util.GetXmlNodeData(xmlDoc, "/presence_server/admin_client_inactivity_timeout", 60000);
				_grabberClientInactivityTimeout = Util.GetXmlNodeData(xmlDoc, "/presence_server/grabber_client_inactivity_timeout", 7000);
				_webClientInactivityTimeout = Util.GetXmlNodeData(xmlDoc, "/presence_server/web_client_inactivity_timeout", 2000);
				// notification options
				_notificationDestination = Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/destination");
				_notificationType = Util.GetXmlNodeData(xmlDoc, "/presence_server/notification/type", NOTIFICATION_NONE);
				
				// Major defaults to 1 and minor to 0, which gives version 1.0 when the element is
				// missing.
				_minGrabberVersion = new Version(Util.GetXmlNodeData(xmlDoc, "/presence_server/min_grabber_version/major", 1), 
					Util.GetXmlNodeData(xmlDoc, "/presence_server/min_grabber_version/minor", 0));

				return true;
			}
			catch (Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return false;
		}

		/// <summary>
		/// Appends the settings as child elements of parent, with the names and nesting that
		/// FromXmlNode reads, so Save followed by Load gives back the same values. If any step
		/// throws, it logs and returns false, and elements appended before that stay in the
		/// document.
		/// </summary>
		public bool ToXmlNode(System.Xml.XmlDocument doc, System.Xml.XmlNode parent)
		{
			bool result = false;
			try 
			{
				System.Xml.XmlNode dbNode = doc.CreateElement("db_conn_string");
				dbNode.InnerText = _dbConnString;
				parent.AppendChild(dbNode);

				System.Xml.XmlNode presPortNode = doc.CreateElement("presence_port");
				presPortNode.InnerText = _presencePort.ToString();
				parent.AppendChild(presPortNode);

				System.Xml.XmlNode dedPortNode = doc.CreateElement("dedicated_port");
				dedPortNode.InnerText = _dedicatedPort.ToString();
				parent.AppendChild(dedPortNode);

				System.Xml.XmlNode poolSizeNode = doc.CreateElement("client_handler_pool_size");
				poolSizeNode.InnerText = _clientHandlerPoolSize.ToString();
				parent.AppendChild(poolSizeNode);

				System.Xml.XmlNode admClInNode = doc.CreateElement("admin_client_inactivity_timeout");
				admClInNode.InnerText = _adminClientInactivityTimeout.ToString();
				parent.AppendChild(admClInNode);

				System.Xml.XmlNode grClInNode = doc.CreateElement("grabber_client_inactivity_timeout");
				grClInNode.InnerText = _grabberClientInactivityTimeout.ToString();
				parent.AppendChild(grClInNode);

				System.Xml.XmlNode wbClInNode = doc.CreateElement("web_client_inactivity_timeout");
				wbClInNode.InnerText = _webClientInactivityTimeout.ToString();
				parent.AppendChild(wbClInNode);

				// notification options
				System.Xml.XmlNode notifNode = doc.CreateElement("notification");
				parent.AppendChild(notifNode);

				System.Xml.XmlNode notifDestNode = doc.CreateElement("destination");
				notifDestNode.InnerText = _notificationDestination;
				notifNode.AppendChild(notifDestNode);

				System.Xml.XmlNode notifTypeNode = doc.CreateElement("type");
				// Written as a decimal number: 0x0003 becomes "3" and NOTIFICATION_ALL becomes
				// 18446744073709551615.
				notifTypeNode.InnerText = _notificationType.ToString();
				notifNode.AppendChild(notifTypeNode);

				System.Xml.XmlNode grVersionNode = doc.CreateElement("min_grabber_version");
				parent.AppendChild(grVersionNode);

				System.Xml.XmlNode majorVersionNode = doc.CreateElement("major");
				// Only major and minor are stored, so the build and revision of the version are
				// lost on a round trip.
				majorVersionNode.InnerText = _minGrabberVersion.Major.ToString();
				grVersionNode.AppendChild(majorVersionNode);

				System.Xml.XmlNode minorVersionNode = doc.CreateElement("minor");
				minorVersionNode.InnerText = _minGrabberVersion.Minor.ToString();
				grVersionNode.AppendChild(minorVersionNode);

				result = true;
			} 
			catch (Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return result;
		}

		/// <summary>
		/// Writes the file on first run; Save logs its own errors, so this catch only sees what
		/// escapes Save.
		/// </summary>
		private bool Init()
		{
			bool result = false;
			try 
			{
				result = this.Save();
			} 
			catch (Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return result;
		}

		public string DBConnString
		{
			get { return _dbConnString; }
			set 
			{ 
				// A null value is stored as an empty string.
				_dbConnString = (null == value) ? "" : value; 
				_isModified = true;
			}
		}

		/// <summary>
		/// This and the setters below store the value as given and mark the settings modified.
		/// </summary>
		public ushort PresencePort
		{
			get { return _presencePort; }
			set 
			{ 
				_presencePort = value;
				_isModified = true;
			}
		}

		public ushort DedicatedPort
		{
			get { return _dedicatedPort; }
			set 
			{ 
				_dedicatedPort = value;
				_isModified = true;
			}
		}

		public int ClientHandlerPoolSize
		{
			get { return _clientHandlerPoolSize; }
			set 
			{ 
				_clientHandlerPoolSize = value;
				_isModified = true;
			}
		}

		public int GrabberClientInactivityTimeout
		{
			get { return _grabberClientInactivityTimeout; }
			set 
			{ 
				_grabberClientInactivityTimeout = value;
				_isModified = true;
			}
		}

		public int AdminClientInactivityTimeout
		{
			get { return _adminClientInactivityTimeout; }
			set 
			{ 
				_adminClientInactivityTimeout = value;
				_isModified = true;
			}
		}

		public int WebClientInactivityTimeout
		{
			get { return _webClientInactivityTimeout; }
			set 
			{ 
				_webClientInactivityTimeout = value;
				_isModified = true;
			}
		}


		/// <summary>
		/// Bitmask of the NOTIFICATION_* flags.
		/// </summary>
		public ulong NotificationType
		{
			get { return _notificationType; }
			set 
			{ 
				_notificationType = value;
				_isModified = true;
			}
		}

		public string NotificationDestination
		{
			get { return _notificationDestination; }
			set 
			{ 
				_notificationDestination = value;
				_isModified = true;
			}
		}

		public Version MinGrabberVersion
		{
			get { return _minGrabberVersion; }
			set 
			{ 
				_minGrabberVersion = value;
				_isModified = true;
			}
		}
	}
}
