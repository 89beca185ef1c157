/*
 * Builds and reads the registration request; UserInfo writes the details and is rebuilt from the
 * outer XML of its node. Without that node, parsing throws and IsValid stays false.
 */
using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Registration request of a new account, with the user's details.
	/// </summary>
	public class RegistrationReq : NetMessage
	{
		public const UInt16 ID = 3;

		private UserInfo _user = new UserInfo();

		public RegistrationReq(eOriginatorType originatorType, UserInfo user) : base(ID, originatorType)
		{
			_user = user;
		}

		public RegistrationReq(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			_user.ToXmlNode(doc, parent);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// The node's outer XML, element included, is what UserInfo's string constructor is
			// given.
			_user = new UserInfo(node.SelectSingleNode(Xml.NODE_USER_INFO).OuterXml);
		}

		public UserInfo User
		{
			get{return _user;}
		}
	}
}
