/*
 * Builds and reads the login message: the user's details are written into the data element by
 * UserInfo and read back from its user-info node. Field initializers run before the base
 * constructor, so the user parsed there is not overwritten.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Login request, with the user's login and password.
	/// </summary>
	public class AuthenticationReq : NetMessage
	{
		public const UInt16 ID = 5;

		private UserInfo _user = new UserInfo();

		public AuthenticationReq(eOriginatorType originatorType, UserInfo user) : base(ID, originatorType)
		{
			_user = user;
		}

		public AuthenticationReq(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			_user.ToXmlNode(doc, parent);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// When the user-info node is missing, SelectSingleNode gives null and this throws;
			// NetMessage's constructor catches it, and IsValid stays false.
			_user = new UserInfo(node.SelectSingleNode(Xml.NODE_USER_INFO).OuterXml);
		}

		public UserInfo User
		{
			get{return _user;}
		}
	}
}
