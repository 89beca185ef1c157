/*
 * Builds and reads the keep-alive: the login plus the version's Major and Minor, each in its own
 * node. Missing or non-numeric version parts throw while parsing, and the message stays invalid.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Keep-alive from a grabber, with its login and program version (major and minor).
	/// </summary>
	public class Ping : NetMessage
	{
		public const UInt16 ID = 1;

		private string _login = "";
		private Version _version = new Version(0, 0);

		public Ping(eOriginatorType originatorType, string login, Version version) : base(ID, originatorType)
		{
			_login = login;
			_version = version;
		}

		public Ping(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_LOGIN, _login);
			AddNode(doc, parent, Xml.NODE_MAJOR, _version.Major.ToString());
			AddNode(doc, parent, Xml.NODE_MINOR, _version.Minor.ToString());
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_login = Util.GetXmlNodeData(node, Xml.NODE_LOGIN);
			// Version's constructor also throws on negative parts, which likewise leaves IsValid
			// false.
			_version = new Version(GetInt(node, Xml.NODE_MAJOR), GetInt(node, Xml.NODE_MINOR));
		}

		public string Login
		{
			get{return _login;}
		}

		public Version Version
		{
			get{return _version;}
		}
	}
}
