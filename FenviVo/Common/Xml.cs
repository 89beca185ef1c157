/*
 * Names the XML elements and attributes that the program's classes read and write, gathered as
 * constants so the writing and reading sides spell them the same way. UserInfo writes its fields
 * as children of user_inf and reads them back by these names, and Yield does the same under yield,
 * also using service_type as an attribute there. Changing a value changes the format, so text
 * written under the old name is no longer found by name.
 */
namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for Xml.
	/// </summary>
	public class Xml
	{
		public const string NODE_DATA                           = "data";
		public const string NODE_TIMESTAMP                      = "ts";
		/// <summary>
		/// Within user_inf each child is looked up by name, so every name used there must stay
		/// distinct.
		/// </summary>
		public const string NODE_LOGIN                          = "login";
		/// <summary>
		/// Holds an eLevel as its number, e.g. "1" for lClientAdmin.
		/// </summary>
		public const string NODE_LEVEL                          = "level";
		public const string NODE_IP                             = "ip";
		public const string NODE_ADDRESS                        = "addr";
		public const string NODE_PORT                           = "port";
		public const string NODE_PRESENCE_PORT                  = "presence_port";
        public const string NODE_DEDICATED_PORT                 = "dedicated_port";
        public const string NODE_DB_CONN_STRING                 = "db_conn_string";
        public const string NODE_GRABBER                        = "grab";
		public const string NODE_MODE                           = "mode";
		public const string NODE_AUTHENTICATION_RESULT          = "auth_res";
		public const string NODE_ACCESS_TYPE                    = "access_type";
		/// <summary>
		/// Used twice: as a user_inf child holding an eServiceType number, and as the attribute
		/// Yield.ToXmlNode puts on the yield element.
		/// </summary>
		public const string NODE_SERVICE_TYPE                   = "service_type";
		/// <summary>
		/// Holds an eUserAccountStatus number from 0 (sNotRegistered) to 4 (sDisabled).
		/// </summary>
		public const string NODE_USER_ACCOUNT_STATUS            = "account_status";
		public const string NODE_DESCRIPTION                    = "descr";
		/// <summary>
		/// Root of one user's data: UserInfo.ToXmlNode appends it under a caller-supplied parent,
		/// and UserInfo's text constructor expects it as the document root.
		/// </summary>
		public const string NODE_USER_INFO                      = "user_inf";
		/// <summary>
		/// Holds the password as plain element text.
		/// </summary>
		public const string NODE_PASSWORD                       = "psw";
		/// <summary>
		/// Holds the Guid in its default string form.
		/// </summary>
		public const string NODE_GUID                           = "guid";
		/// <summary>
		/// Both dates are DateTime tick counts as decimal text, not formatted dates.
		/// </summary>
		public const string NODE_REGISTRATION_DATE              = "reg_date";
		public const string NODE_ACTIVATION_DATE                = "act_date";
		/// <summary>
		/// A TimeSpan tick count; 864000000000 is one day.
		/// </summary>
		public const string NODE_SERVICE_PERIOD                 = "serv_per";		
		public const string NODE_FIRST_NAME                     = "f_name";
		public const string NODE_LAST_NAME                      = "l_name";
		public const string NODE_EMAIL                          = "email";
		/// <summary>
		/// An eGender number from 0 to 2.
		/// </summary>
		public const string NODE_GENDER                         = "gender";
		public const string NODE_COUNTRY                        = "country";
		public const string NODE_USER_LIST                      = "user_lst";		
		public const string NODE_GRABBER_STATUS_LIST            = "grab_stat_lst";
		public const string NODE_GRABBER_STATUS                 = "grab_stat";
		public const string NODE_HOST                           = "host";
		public const string NODE_ALIAS                          = "alias";
		public const string NODE_ENC_PROFILE                    = "enc_prof";
		public const string NODE_PUB_POINT                      = "pub_pt";
		public const string NODE_ON                             = "on";
		public const string NODE_OFF                            = "off";
		public const string NODE_ALWAYS_ON                      = "always_on";
		public const string NODE_STATE                          = "state";
		public const string NODE_CLIENT_LIST                    = "client_lst";
		public const string NODE_CLIENT                         = "client";
		public const string NODE_CLIENT_TYPE                    = "client_type";
		public const string NODE_TYPE                           = "type";
		public const string NODE_LAST_SEEN                      = "last_seen";
		public const string NODE_TAG                            = "tag";
		public const string NODE_RECEIVER                       = "rcvr";
		public const string NODE_SENDER                         = "sndr";
		public const string NODE_AUTHENTICATED                  = "auth";
		/// <summary>
		/// Written by Yield.ToXmlNode with the service type attribute and three integer children.
		/// </summary>
		public const string NODE_YIELD                          = "yield";
		/// <summary>
		/// These three hold Yield's limits as decimal integers.
		/// </summary>
		public const string NODE_SIMULTANEOUS_BROADCAST         = "simult_broad";
		public const string NODE_SIMULTANEOUS_WATCH             = "simult_watch";
		public const string NODE_MAX_BITRATE                    = "max_bitrate";
		public const string NODE_SERVICE_LIST                   = "service_list";
		public const string NODE_SYSADMIN                       = "sysadmin";
		public const string NODE_PRESENCE_SERVER                = "presence_server";
		public const string NODE_CLIENT_HANDLER_POOL_SIZE       = "client_handler_pool_size";
		public const string NODE_ADMIN_CLIENT_REMOVAL_TIMEOUT   = "admin_client_inactivity_timeout";
		public const string NODE_GRABBER_CLIENT_REMOVAL_TIMEOUT = "grabber_client_inactivity_timeout";
		public const string NODE_WEB_CLIENT_REMOVAL_TIMEOUT     = "web_client_inactivity_timeout";
		public const string NODE_NOTIFICATION                   = "notification";
		public const string NODE_DESTINATION                    = "destination";
		public const string NODE_ACTIVATION_TYPE                = "activ_type";
		public const string NODE_MIN_GRABBER_VERSION            = "min_grabber_version";
		public const string NODE_MAJOR                          = "major";
		public const string NODE_MINOR                          = "minor";
		public const string NODE_BITRATE                        = "bitrate";
		public const string NODE_SESSION                        = "session";
		public const string NODE_ACTIVATION                     = "activation";
		public const string NODE_LOGOUT                         = "logout";
		public const string NODE_ID                             = "id";
		public const string NODE_DATETIME                       = "datetime";
		public const string NODE_STATISTICS                     = "statistics";
		public const string NODE_DIAGNOSTICS                    = "diagnostics";
		/// <summary>
		/// An unsigned 64-bit count as decimal text, parsed with ulong.Parse.
		/// </summary>
		public const string NODE_SESSIONS_COUNT                 = "sessions_count";
		public const string NODE_UPLOAD                         = "upload";
		public const string NODE_DOWNLOAD                       = "download";
		public const string NODE_SIZE                           = "size";
		public const string NODE_ACTIVE                         = "active";
		public const string NODE_TOTAL                          = "total";
		public const string NODE_RESTART                        = "restart";
		public const string NODE_CAPTURE                        = "capture";
        public const string NODE_USER                           = "user";
        public const string NODE_REMOTE_ACCESS                  = "rem_access";
		public const string NODE_LOCAL_STATION_PARAMETERS       = "local_station_params";

		/// <summary>
		/// Has no state; the constants are reached through the type name, so no instance is needed.
		/// </summary>
		public Xml()
		{
			
		}
	}
}
