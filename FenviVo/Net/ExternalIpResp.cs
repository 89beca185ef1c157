/*
 * Carries one IPEndPoint as address and port child nodes inside an IP node, written by AddEndPoint
 * and read by GetEndPoint.
 */
using System;
using System.Net;
using System.Xml;
using FenviVo.Common;

namespace FenviVo.Net
{
	/// <summary>
	/// The endpoint the presence server sees the sender of an ExternalIpReq at.
	/// </summary>
	public class ExternalIpResp : NetMessage
	{
		public const UInt16 ID = 8;

		private IPEndPoint _externalIP = null;

		public ExternalIpResp(eOriginatorType originatorType, IPEndPoint externalIP) : base(ID, originatorType)
		{
			_externalIP = externalIP;
		}

		public ExternalIpResp(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			// With a null endpoint no IP node is written.
			AddEndPoint(doc, parent, Xml.NODE_IP, _externalIP);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// Gives null when the IP node is absent; a malformed address or port throws and leaves
			// IsValid false.
			_externalIP = GetEndPoint(node, Xml.NODE_IP);
		}

		public IPEndPoint ExternalIP
		{
			get{return _externalIP;}
		}
	}
}
