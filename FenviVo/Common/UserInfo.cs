/*
 * Holds one user account's login, password, level, service and account status, dates and personal
 * details, and converts it to and from a user_inf XML element whose children carry enums as byte
 * numbers and dates and periods as tick counts. Every public property setter except Statistics
 * raises Modified, while the constructors, FromXmlNode and Update write fields directly, so Update
 * raises Modified once for a whole batch of changes. The static label arrays are indexed by enum
 * value, which ToString relies on for its readable lines. Statistics lives only in memory: no
 * copy, XML or text form includes it.
 */
using System;
using System.Xml;
using System.Text;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for UserInfo.
	/// </summary>
	public partial class UserInfo
	{
		/// <summary>
		/// The numeric values of these enums are what ToXmlNode writes and FromXmlNode casts back,
		/// so reordering members changes how stored data is read.
		/// </summary>
		public enum eLevel { lRestricted = 0, lClientAdmin, lSystemAdmin };
		public enum eAccessType { aPrivate = 0, aPublic };		
		public enum eServiceType { sBasic = 0, sAdvanced, sPremium };
		public enum eGender { gUnspecified = 0, gMale, gFemale };

		/// <summary>
		/// Each call builds a new array; entry i is the label for the eLevel whose value is i, as
		/// ToString indexes it, so it must keep the enum's order and length.
		/// </summary>
		public static string[] Levels
		{
			get
			{
				return new string[] { "Restricted", "Client Administrator", "System Administrator" };
			}
		}
		/// <summary>
		/// Indexed by eGender value in ToString, e.g. gFemale (2) gives "Female".
		/// </summary>
		public static string[] Genders
		{
			get
			{
				return new string[] { "Unspecified", "Male", "Female" };
			}
		}
		/// <summary>
		/// In eServiceType order; ToString does not use it.
		/// </summary>
		public static string[] ServiceTypes
		{
			get
			{
				return new string[] { "Basic", "Advanced", "Premium" };
			}
		}
		/// <summary>
		/// Indexed by eAccessType value in ToString.
		/// </summary>
		public static string[] AccessTypes
		{
			get
			{
				return new string[] { "Private", "Public" };
			}
		}
		/// <summary>
		/// Five labels in eUserAccountStatus order, indexed by account status in ToString;
		/// sAboutToExpire (2) gives "About to Expire".
		/// </summary>
		public static string[] AccountStatuses
		{
			get
			{
				return new string[] { "NotRegistered", "Valid", "About to Expire", "Expired", "Disabled" };
			}
		}

		/// <summary>
		/// Raised after each property setter except Statistics and after a successful Update;
		/// setting a property to the value it already holds still raises it.
		/// </summary>
		public event EventHandler Modified;
		/// <summary>
		/// Does nothing when no handler is attached; handlers get this instance as sender and empty
		/// event args.
		/// </summary>
		private void NotifyModifiedEventListeners()
		{
			if(Modified != null)
				Modified(this, new EventArgs());
		}

		private string _login = "";
		private string _password = "";
		/// <summary>
		/// A new account defaults to client administrator, not to the restricted level with value
		/// 0.
		/// </summary>
		private eLevel _level = eLevel.lClientAdmin;
		private eAccessType _accessType = eAccessType.aPrivate;
		private eServiceType _serviceType = eServiceType.sBasic;		
		private Guid _guid = Guid.Empty;
		/// <summary>
		/// Both dates default to the local time at construction; the long, three-argument and
		/// parameterless constructors never set _registrationDate, so it keeps that time unless
		/// XML, the copy constructor or Update supplies one.
		/// </summary>
		private DateTime _registrationDate = DateTime.Now;
		private DateTime _activationDate = DateTime.Now;
		/// <summary>
		/// Zero until set; serialized as a TimeSpan tick count.
		/// </summary>
		private TimeSpan _servicePeriod = TimeSpan.FromSeconds(0.0);
		private eUserAccountStatus _accountStatus = eUserAccountStatus.sNotRegistered;
		private string _firstName = "";
		private string _lastName = "";
		private string _email = "";
		private eGender _gender = eGender.gUnspecified;
		private string _country = "";
		/// <summary>
		/// Kept only in memory: set through the property, never copied or written to XML.
		/// </summary>
		private Statistics _statistics = null;
        private ulong _sessionCount = 0;

		// Constructor
		public UserInfo(string login, string password, eLevel level, eAccessType accessType,
                        eServiceType serviceType, Guid guid, DateTime activationDate, TimeSpan servicePeriod,
                        string firstName, string lastName, string email, eGender gender, string country)
		{
			// Takes the values as given, without checks; registration date, account status and
			// session count keep their field defaults.
			_login = login;
			_password = password;
			_level = level;
			_accessType = accessType;
			_serviceType = serviceType;
			_guid = guid;			
			_activationDate = activationDate;
			_servicePeriod = servicePeriod;
			_firstName = firstName;
			_lastName = lastName;
			_email = email;
			_gender = gender;
			_country = country;
		}

		public UserInfo()
		{
		
		}

		/// <summary>
		/// Copies every field but _statistics from user through its getters.
		/// </summary>
		public UserInfo(UserInfo user)
		{
			if(!Equals(user))
			{
				_login = user.Login;
				_password = user.Password;
				_level = user.Level;
				_accessType = user.AccessType;
				_serviceType = user.ServiceType;
				_sessionCount = user.SessionCount;
				_guid = user.Guid;
				_registrationDate = user.RegistrationDate;
				_activationDate = user.ActivationDate;
				_servicePeriod = user.ServicePeriod;
				_accountStatus = user.AccountStatus;
				_firstName = user.FirstName;
				_lastName = user.LastName;
				_email = user.Email;
				_gender = user.Gender;
				_country = user.Country;
			}
		}

        /// <summary>
        /// Only login, password and guid are set; the rest keep field defaults, e.g. level
        /// lClientAdmin and status sNotRegistered.
        /// </summary>
        public UserInfo(string login, string password, Guid guid)
        {
            _login = login;
            _password = password;
            _guid = guid;
        }

		/// <summary>
		/// Parses the text at once; a parse failure is logged rather than thrown, so the object is
		/// still created.
		/// </summary>
		public UserInfo(string xml)
		{
			FromXmlNode(xml);
		}

		/// <summary>
		/// The user_inf element is attached to parent before its children are added, so on a
		/// failure it stays in the document partly filled while the method logs the exception and
		/// returns false; on success it holds 16 child elements.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				XmlNode userInfoNode = doc.CreateElement(Xml.NODE_USER_INFO);
				parent.AppendChild(userInfoNode);

				XmlNode subNode = null;

				// login
				subNode = doc.CreateElement(Xml.NODE_LOGIN);
				subNode.InnerText = _login;
				userInfoNode.AppendChild(subNode);

				// password
				subNode = doc.CreateElement(Xml.NODE_PASSWORD);
				subNode.InnerText = _password;
				userInfoNode.AppendChild(subNode);

				// level
				subNode = doc.CreateElement(Xml.NODE_LEVEL);
				// Enums are written as their numbers, e.g. lSystemAdmin becomes "2".
				subNode.InnerText = ((byte)_level).ToString();
				userInfoNode.AppendChild(subNode);				

				// access type
				subNode = doc.CreateElement(Xml.NODE_ACCESS_TYPE);
				subNode.InnerText = ((byte)_accessType).ToString();
				userInfoNode.AppendChild(subNode);

				// service type
				subNode = doc.CreateElement(Xml.NODE_SERVICE_TYPE);
				subNode.InnerText = ((byte)_serviceType).ToString();
				userInfoNode.AppendChild(subNode);

                // sessions count
                subNode = doc.CreateElement(Xml.NODE_SESSIONS_COUNT);
                subNode.InnerText = _sessionCount.ToString();
				userInfoNode.AppendChild(subNode);

				// guid
				subNode = doc.CreateElement(Xml.NODE_GUID);
				subNode.InnerText = _guid.ToString();
				userInfoNode.AppendChild(subNode);									

				// registration date
				subNode = doc.CreateElement(Xml.NODE_REGISTRATION_DATE);
				// Dates are written as raw tick counts, so the DateTimeKind is not kept:
				// FromXmlNode rebuilds them with DateTimeKind.Unspecified.
				subNode.InnerText = _registrationDate.Ticks.ToString();
				userInfoNode.AppendChild(subNode);

				// activation date
				subNode = doc.CreateElement(Xml.NODE_ACTIVATION_DATE);
				subNode.InnerText = _activationDate.Ticks.ToString();
				userInfoNode.AppendChild(subNode);

				// service period
				subNode = doc.CreateElement(Xml.NODE_SERVICE_PERIOD);
				// A one-day period is written as 864000000000.
				subNode.InnerText = _servicePeriod.Ticks.ToString();
				userInfoNode.AppendChild(subNode);

				// account status
				subNode = doc.CreateElement(Xml.NODE_USER_ACCOUNT_STATUS);
				subNode.InnerText = ((byte)_accountStatus).ToString();
				userInfoNode.AppendChild(subNode);

				// first name
				subNode = doc.CreateElement(Xml.NODE_FIRST_NAME);
				subNode.InnerText = _firstName;
				userInfoNode.AppendChild(subNode);

				// last name
				subNode = doc.CreateElement(Xml.NODE_LAST_NAME);
				subNode.InnerText = _lastName;
				userInfoNode.AppendChild(subNode);

				// gender
				subNode = doc.CreateElement(Xml.NODE_GENDER);
				subNode.InnerText = ((byte)_gender).ToString();
				userInfoNode.AppendChild(subNode);

				// email
				subNode = doc.CreateElement(Xml.NODE_EMAIL);
				subNode.InnerText = _email;
				userInfoNode.AppendChild(subNode);

				// country
				subNode = doc.CreateElement(Xml.NODE_COUNTRY);
				subNode.InnerText = _country;
				userInfoNode.AppendChild(subNode);

                return true;
			}
			catch(Exception ex)
			{
				Generic.Logger.WriteLog(ex.Message);
				Generic.Logger.WriteLog(ex.StackTrace);
                return false;
			}			
		}

		/// <summary>
		/// Reads what ToXmlNode writes: the user_inf element, as text. On a failure the fields
		/// read so far are kept and the rest keep their defaults.
		/// </summary>
		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, the parser does not fetch external resources such as DTDs
				// referenced by the text.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				// The root element's children are read, so the text must be the user_inf element
				// itself rather than a document holding it deeper down.
				XmlNode node = doc.DocumentElement;

				_login = Generic.Util.GetXmlNodeData(node, Xml.NODE_LOGIN);
				_password = Generic.Util.GetXmlNodeData(node, Xml.NODE_PASSWORD);
				// byte.Parse rejects text outside 0 to 255 and ends the read; a number that fits a
				// byte but matches no member is cast and stored as is.
				_level = (eLevel)byte.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_LEVEL));
				_accessType = (eAccessType)byte.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_ACCESS_TYPE));
				_serviceType = (eServiceType)byte.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_SERVICE_TYPE));
				_sessionCount = ulong.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_SESSIONS_COUNT));
				// new Guid throws on text not in a recognized GUID format, which ends the read
				// here.
				_guid = new Guid(Generic.Util.GetXmlNodeData(node, Xml.NODE_GUID));
				// new DateTime throws when the tick count is outside the DateTime range, which
				// also ends the read.
				_registrationDate = new DateTime(long.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_REGISTRATION_DATE)));
				_activationDate = new DateTime(long.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_ACTIVATION_DATE)));
				_servicePeriod = new TimeSpan(long.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_SERVICE_PERIOD)));
				_accountStatus = (eUserAccountStatus)byte.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_USER_ACCOUNT_STATUS));
				_firstName = Generic.Util.GetXmlNodeData(node, Xml.NODE_FIRST_NAME);
				_lastName = Generic.Util.GetXmlNodeData(node, Xml.NODE_LAST_NAME);
				_gender = (eGender)byte.Parse(Generic.Util.GetXmlNodeData(node, Xml.NODE_GENDER));
				_email = Generic.Util.GetXmlNodeData(node, Xml.NODE_EMAIL);
				_country = Generic.Util.GetXmlNodeData(node, Xml.NODE_COUNTRY);
			}
			catch(Exception ex)
			{
				Generic.Logger.WriteLog(ex.Message);
				Generic.Logger.WriteLog(ex.StackTrace);
			}
		}
		
		public string Login
		{
			set
			{
				_login = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _login;
			}
		}

		public string Password
		{
			set
			{
				_password = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _password;
			}
		}

		public eLevel Level
		{
			set
			{				
				_level = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _level;
			}
		}

		public eAccessType AccessType
		{
			set
			{
				_accessType = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _accessType;
			}
		}

		public eServiceType ServiceType
		{
			set
			{
				_serviceType = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _serviceType;
			}
		}

		public Guid Guid
		{
			set
			{
				_guid = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _guid;
			}
		}

		public DateTime ActivationDate
		{
			set
			{				
				_activationDate = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _activationDate;
			}
		}

		public DateTime RegistrationDate
		{
			set
			{				
				_registrationDate = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _registrationDate;
			}
		}

		public TimeSpan ServicePeriod
		{
			set
			{				
				_servicePeriod = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _servicePeriod;
			}
		}

		public eUserAccountStatus AccountStatus
		{
			set
			{				
				_accountStatus = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _accountStatus;
			}
		}

		public string FirstName
		{
			set
			{				
				_firstName = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _firstName;
			}
		}

		public string LastName
		{
			set
			{				
				_lastName = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _lastName;
			}
		}

		public string Email
		{
			set
			{				
				_email = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _email;
			}
		}

		public eGender Gender
		{
			set
			{				
				_gender = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _gender;
			}
		}

		public string Country
		{
			set
			{				
				_country = value;
				// Notify listeners
				NotifyModifiedEventListeners();
			}
			get
			{
				return _country;
			}
		}

        public ulong SessionCount
        {
            set
            {
                _sessionCount = value;
                // Notify listeners
                NotifyModifiedEventListeners();
            }
            get
            {
                return _sessionCount;
            }
        }

		public Statistics Statistics
		{
			set
			{
				_statistics = value;
			}
			get
			{
				return _statistics;
			}
		}
		
		/// <summary>
		/// Copies everything but login, session count and statistics from user and raises Modified
		/// once rather than per field; returns false and leaves this object untouched when the
		/// comparison finds user is this object.
		/// </summary>
		public bool Update(UserInfo user)
		{
			// Compare references
			if(this != user)
			{				
				_password = user.Password;
				_level = user.Level;
				_accessType = user.AccessType;
				_serviceType = user.ServiceType;
				_guid = user.Guid;
				_registrationDate = user.RegistrationDate;
				_activationDate = user.ActivationDate;
				_servicePeriod = user.ServicePeriod;
				_accountStatus = user.AccountStatus;
				_firstName = user.FirstName;
				_lastName = user.LastName;
				_email = user.Email;
				_gender = user.Gender;
				_country = user.Country;

				// Notify listeners
				NotifyModifiedEventListeners();

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Builds fourteen lines joined by "\n" with no trailing newline, leaving out service type
		/// and session count; enums are shown through the label arrays, so an enum value beyond an
		/// array's length throws here.
		/// </summary>
		public override string ToString()
		{
			StringBuilder s = new StringBuilder();
				
			s.Append(_login);
			s.Append("\n");
			s.Append(_password);
			s.Append("\n");
			s.Append(Levels[(int)_level]);
			s.Append("\n");
			s.Append(AccessTypes[(int)_accessType]);
			s.Append("\n");
			// The GUID is shown in upper-case hexadecimal.
			s.Append(_guid.ToString().ToUpper());
			s.Append("\n");
			// Dates use the current culture's default format.
			s.Append(_registrationDate.ToString());
			s.Append("\n");
			s.Append(_activationDate.ToString());
			s.Append("\n");
			// TotalDays in fixed-point with the culture's default decimal count; width 1 never
			// pads, e.g. 36 hours gives 1.50 where two decimals are the default.
			s.Append(String.Format("{0, 1:F}", _servicePeriod.TotalDays));
			s.Append("\n");
			s.Append(AccountStatuses[(int)_accountStatus]);
			s.Append("\n");			
			s.Append(_firstName);
			s.Append("\n");
			s.Append(_lastName);
			s.Append("\n");
			s.Append(_email);
			s.Append("\n");
			s.Append(Genders[(int)_gender]);
			s.Append("\n");
			s.Append(_country);

			return s.ToString();
		}
	}
}
