using System;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// Asks the presence server for the endpoint it sees the sender at.
	/// </summary>
	public class ExternalIpReq : NetMessage
	{
		public const UInt16 ID = 7;

		public ExternalIpReq(eOriginatorType originatorType) : base(ID, originatorType) {}

		public ExternalIpReq(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent) {}

		protected override void FromXmlNode(XmlNode node) {}
	}
}
