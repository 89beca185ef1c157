using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Asks a grabber for the status of its grabbers on behalf of a user, who is named again in
	/// the answer.
	/// </summary>
	public class GrabberStatusReq : NetMessage
	{
		public const UInt16 ID = 9;

		private string _user = "";

		public GrabberStatusReq(eOriginatorType originatorType, string user) : base(ID, originatorType)
		{
			_user = user;
		}

		public GrabberStatusReq(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_USER, _user);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_user = Util.GetXmlNodeData(node, Xml.NODE_USER);
		}

		public string User
		{
			get{return _user;}
		}
	}
}
