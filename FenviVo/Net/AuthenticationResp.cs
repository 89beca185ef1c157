/*
 * Builds and reads the login answer: the result travels as its integer value and the description
 * as plain text. A received message is parsed in NetMessage's constructor, which calls FromXmlNode
 * and sets IsValid only if parsing succeeds.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// The presence server's answer to an AuthenticationReq: the result and, on failure, why.
	/// </summary>
	public class AuthenticationResp : NetMessage
	{
		public const UInt16 ID = 6;

		private eAuthenticationResult _result = eAuthenticationResult.rInvalidLogin;
		private string _errorDescription = "";

		public AuthenticationResp(eOriginatorType originatorType, eAuthenticationResult result, string errorDescription) : base(ID, originatorType)
		{
			_result = result;
			_errorDescription = errorDescription;
		}

		public AuthenticationResp(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			// The enum is sent as its integer, so both ends must share the same numbering of
			// eAuthenticationResult.
			AddNode(doc, parent, Xml.NODE_AUTHENTICATION_RESULT, ((int)_result).ToString());
			AddNode(doc, parent, Xml.NODE_DESCRIPTION, _errorDescription);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// A missing or non-numeric result makes int.Parse throw, which leaves the message
			// invalid; any integer is cast, even one with no named member.
			_result = (eAuthenticationResult)GetInt(node, Xml.NODE_AUTHENTICATION_RESULT);
			// A missing description reads back as an empty string.
			_errorDescription = Util.GetXmlNodeData(node, Xml.NODE_DESCRIPTION);
		}

		public eAuthenticationResult Result
		{
			get{return _result;}
		}

		public string ErrorDescription
		{
			get{return _errorDescription;}
		}
	}
}
