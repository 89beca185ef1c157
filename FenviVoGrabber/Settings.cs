/*
 * Holds the grabber's runtime settings and saves the user's login and password to an XML file.
 * Load reads that file, or, if the file is missing, writes a new one through Init and Save. The
 * loaded user is tied to a machine-wide identifier, which the Guid property reads from the
 * local-machine registry or creates there first. Setting User or ClientSettings marks the object
 * modified and raises Modified. The finalizer saves any pending change, and a successful Save
 * clears the flag.
 */
#region Using Directives

using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;
using FenviVo.Generic;
using FenviVo.Common;

#endregion

namespace FenviVo.Grabber
{
	/// <summary>
	/// Summary description for Settings.
	/// </summary>
	public class Settings
	{
		#region Constants

		/// <summary>
		/// Registry path under HKEY_LOCAL_MACHINE where the machine identifier is kept; the Guid
		/// property reads it and creates it when it is absent.
		/// </summary>
		private const string REG_KEY_FENVIVO_GRABBER = @"Software\GLS";
		private const string REG_VALUE_GUID = "guid";

		#endregion

		#region Member Variables

		/// <summary>
		/// Target of Load and Save; the constructor puts grabber.xml here in place of a null or
		/// empty name.
		/// </summary>
		private String _fileName = "";
		/// <summary>
		/// Set by NotifyModifiedListeners and cleared only by a successful Save; the finalizer
		/// saves only while it is true.
		/// </summary>
		private bool _isModified = false;

		private PresenceServer _presenceServer = new PresenceServer();
		private ServicePolicy _servicePolicy = new ServicePolicy();
		private UserInfo _user = new UserInfo();
		/// <summary>
		/// Changed only through the IsAuthenticated setter; Load and Save neither read nor write
		/// it.
		/// </summary>
		private bool _isAuthenticated = false;
		private ClientSettings _clientSettings = new ClientSettings();

		#endregion

		#region Events

		#region Modified

		public event System.EventHandler Modified;

		/// <summary>
		/// The flag is set before listeners run, so a listener that calls Save clears it again.
		/// </summary>
		private void NotifyModifiedListeners()
		{
			_isModified = true;
			if(Modified != null)
				Modified(this, EventArgs.Empty);
		}

		#endregion

		#endregion
			
		#region Construction

		public Settings(string file)
		{
			// Example: new Settings("") and new Settings(null) both use grabber.xml, which is
			// resolved against the current working directory.
			_fileName = (file == null || file.Equals("")) ? @"grabber.xml" : file;			
		}
		
		/// <summary>
		/// Saves at collection time only if User or ClientSettings was assigned since the last
		/// successful Save; Save logs any failure instead of throwing.
		/// </summary>
		~Settings()
		{
			if(_isModified)
			{
				Save();
			}
		}
		#endregion

		#region Methods

		#region ISettingsHandler

		public bool Load()
		{
			bool result = false;

			XmlDocument doc = new XmlDocument();

			// A missing file is not treated as an error: Init writes one from the current
			// in-memory user, and its result becomes Load's result.
			if(!File.Exists(_fileName))
			{
				return Init();
			}
			try
			{
				using(XmlTextReader txtReader = new XmlTextReader(_fileName))
				{
					// Keeps the reader from fetching external DTDs or entities that the file
					// refers to.
					txtReader.XmlResolver = null;
					doc.Load(txtReader);
				}

				// The password is kept encrypted for the current Windows user; a file written
				// before holds it as plain text, which is read as it is.
				string password = Util.GetXmlNodeData(doc, @"/grab/user_inf/psw");
				try
				{
					password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
				}
				catch(Exception) {}
				// Reading Guid may create the registry value on first use; if registry access
				// fails, the user gets Guid.Empty.
				_user = new UserInfo(Util.GetXmlNodeData(doc, @"/grab/user_inf/login"), password, Guid);
                // Level is always set to lClientAdmin, whatever the file holds.
                _user.Level = UserInfo.eLevel.lClientAdmin;

				// Reached only if every step above succeeded; an exception before this point is
				// logged, and Load returns false.
				result = true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_GRABBER);
				Logger.WriteLog(ex.StackTrace, Logger.LL_GRABBER);
			}

			return result;
		}

		public bool Save()
		{
			bool result = false;

			try
			{
				XmlDocument doc = new XmlDocument();

				// The file is rebuilt from scratch each time; only login and psw are stored, so
				// other settings are not persisted. psw is encrypted for the current Windows user.
				doc.LoadXml("<grab></grab>");
				XmlNode node = doc.CreateElement("user_inf");
				doc.DocumentElement.AppendChild(node);

                XmlNode subNode = null;
                subNode = doc.CreateElement("login");
                subNode.InnerText = _user.Login;
                node.AppendChild(subNode);

                subNode = doc.CreateElement("psw");
                // Because the data is protected for the current user, Load run under another
                // account cannot unprotect it and keeps the Base64 text as the password.
                subNode.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(_user.Password), null, DataProtectionScope.CurrentUser));
                node.AppendChild(subNode);

				// Overwrites the whole file in UTF-8; if writing throws, _isModified stays set, so
				// the finalizer will try again.
				using(XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.UTF8))
				{
					doc.Save(writer);
				}
				_isModified = false;
				result = true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_GRABBER);
				Logger.WriteLog(ex.StackTrace, Logger.LL_GRABBER);
			}

			return result;
		}

		/// <summary>
		/// Creates the first file by saving the current in-memory values and returns whatever Save
		/// returns.
		/// </summary>
		private bool Init()
		{
			bool result = false;
			try
			{
				result = Save();
			
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_GRABBER);
				Logger.WriteLog(ex.StackTrace, Logger.LL_GRABBER);
			}

			return result;
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Unlike User and ClientSettings, replacing this does not raise Modified.
		/// </summary>
		public PresenceServer PresenceServer
		{
			get
			{
				return _presenceServer;
			}

			set
			{
				_presenceServer = value;
			}
		}

		/// <summary>
		/// Any assignment, even of the same instance, raises Modified, so the finalizer will save
		/// the login and password.
		/// </summary>
		public UserInfo User
		{
			get
			{
				return _user;
			}

			set
			{
				_user = value;
				
				NotifyModifiedListeners();
			}
		}

		public bool IsAuthenticated
		{
			get
			{
				return _isAuthenticated;
			}


			set
			{
				_isAuthenticated = value;
			}
		}

		/// <summary>
		/// Read-only reference; callers can change only the instance's contents, which Save does
		/// not store.
		/// </summary>
		public ServicePolicy ServicePolicy
		{
			get
			{
				return _servicePolicy;
			}
		}

		public ClientSettings ClientSettings
		{
			get
			{
				return _clientSettings;
			}

			set
			{
				_clientSettings = value;
				
				NotifyModifiedListeners();
			}
		}

		#region Guid

		/// <summary>
		/// Every read goes to the registry. An existing value is parsed; otherwise the key is
		/// created, and a new upper-case GUID is stored and read back. Any exception, such as
		/// missing write rights or a stored value that cannot be parsed, yields Guid.Empty, which
		/// is not stored.
		/// </summary>
		public Guid Guid
		{
			get
			{
				try
				{
					using(RegistryKey regKey = Registry.LocalMachine.OpenSubKey(REG_KEY_FENVIVO_GRABBER))
					{
						if(regKey != null && regKey.GetValue(REG_VALUE_GUID) != null)
						{
							return new Guid((string)regKey.GetValue(REG_VALUE_GUID));
						}
					}

					using(RegistryKey regKey = Registry.LocalMachine.CreateSubKey(REG_KEY_FENVIVO_GRABBER))
					{
						regKey.SetValue(REG_VALUE_GUID, System.Guid.NewGuid().ToString().ToUpper());
					
						return new Guid((string)regKey.GetValue(REG_VALUE_GUID));
					}

				}
				catch(Exception)
				{
					return Guid.Empty;
				}
			}
		}

		#endregion

		#endregion
	}

}
