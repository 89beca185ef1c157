/*
 * Builds and reads the registration answer: the account status as an integer and a text
 * description. The status is required when parsing; a missing or non-numeric one throws inside
 * NetMessage's constructor and the message stays invalid.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// The presence server's answer to a RegistrationReq: the account's status and, when
	/// refused, why.
	/// </summary>
	public class RegistrationResp : NetMessage
	{
		public const UInt16 ID = 4;

		/// <summary>
		/// The default matters only until a constructor sets it; parsing overwrites it.
		/// </summary>
		private eUserAccountStatus _userAccountStatus = eUserAccountStatus.sNotRegistered;
		private string _errorDescription = "";

		public RegistrationResp(eOriginatorType originatorType, eUserAccountStatus userAccountStatus, string errorDescription) : base(ID, originatorType)
		{
			_userAccountStatus = userAccountStatus;
			_errorDescription = errorDescription;
		}

		public RegistrationResp(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			// Sent as the integer value of eUserAccountStatus; both sides must share its
			// numbering.
			AddNode(doc, parent, Xml.NODE_USER_ACCOUNT_STATUS, ((int)_userAccountStatus).ToString());
			AddNode(doc, parent, Xml.NODE_DESCRIPTION, _errorDescription);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// Any integer is cast, even one that names no member.
			_userAccountStatus = (eUserAccountStatus)GetInt(node, Xml.NODE_USER_ACCOUNT_STATUS);
			// An absent description reads back as an empty string.
			_errorDescription = Util.GetXmlNodeData(node, Xml.NODE_DESCRIPTION);
		}

		public eUserAccountStatus UserAccountStatus
		{
			get{return _userAccountStatus;}
		}

		public string ErrorDescription
		{
			get{return _errorDescription;}
		}
	}
}
