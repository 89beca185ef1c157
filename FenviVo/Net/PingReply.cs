/*
 * Builds and reads the answer to a Ping: account status, service type and version-update status as
 * integers, plus an authenticated flag. The timestamp is not a field of its own: the constructor
 * puts the ping's ticks into the base timestamp, which Serialize writes and the receiving
 * NetMessage constructor reads back. Every field here is required when parsing; any missing one
 * throws and leaves the message invalid.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// The presence server's answer to a Ping. Its timestamp is the ping's own, so the grabber can
	/// measure the round trip.
	/// </summary>
	public class PingReply : NetMessage
	{
		public const UInt16 ID = 2;

		private eUserAccountStatus _userAccountStatus = eUserAccountStatus.sNotRegistered;
		/// <summary>
		/// The service type is the enum nested in UserInfo.
		/// </summary>
		private UserInfo.eServiceType _serviceType = UserInfo.eServiceType.sBasic;
		private eVersionUpdateStatus _versionUpdate = eVersionUpdateStatus.vLatestInstalled;
		private bool _authenticated = false;

		public PingReply(eOriginatorType originatorType, long pingTimestamp, eUserAccountStatus userAccountStatus,
			UserInfo.eServiceType serviceType, eVersionUpdateStatus versionUpdate, bool authenticated) : base(ID, originatorType)
		{
			// This replaces the send time set by NetMessage's field initializer; a ping stamped
			// 1000 ticks is answered with a reply stamped 1000.
			_timestamp = pingTimestamp;
			_userAccountStatus = userAccountStatus;
			_serviceType = serviceType;
			_versionUpdate = versionUpdate;
			_authenticated = authenticated;
		}

		public PingReply(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_USER_ACCOUNT_STATUS, ((int)_userAccountStatus).ToString());
			AddNode(doc, parent, Xml.NODE_SERVICE_TYPE, ((int)_serviceType).ToString());
			// The update status goes under the min-grabber-version node and is read back from that
			// same node, so the two sides stay consistent.
			AddNode(doc, parent, Xml.NODE_MIN_GRABBER_VERSION, ((int)_versionUpdate).ToString());
			// Written as "True" or "False" so that bool.Parse can read it.
			AddNode(doc, parent, Xml.NODE_AUTHENTICATED, _authenticated.ToString());
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_userAccountStatus = (eUserAccountStatus)GetInt(node, Xml.NODE_USER_ACCOUNT_STATUS);
			_serviceType = (UserInfo.eServiceType)GetInt(node, Xml.NODE_SERVICE_TYPE);
			_versionUpdate = (eVersionUpdateStatus)GetInt(node, Xml.NODE_MIN_GRABBER_VERSION);
			// An absent flag gives an empty string, on which bool.Parse throws.
			_authenticated = bool.Parse(Util.GetXmlNodeData(node, Xml.NODE_AUTHENTICATED));
		}

		public eUserAccountStatus UserAccountStatus
		{
			get{return _userAccountStatus;}
		}

		public UserInfo.eServiceType ServiceType
		{
			get{return _serviceType;}
		}

		public eVersionUpdateStatus VersionUpdate
		{
			get{return _versionUpdate;}
		}

		public bool Authenticated
		{
			get{return _authenticated;}
		}
	}
}
