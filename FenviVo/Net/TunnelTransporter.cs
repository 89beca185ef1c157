/*
 * Wraps another message's bytes as base64 text in a data child node, beside the receiver's
 * endpoint. On receipt the bytes are decoded back, and they can be parsed by the message class
 * their first two bytes name.
 */
using System;
using System.Net;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Carries another serialized message through the presence server to its receiver; the bytes
	/// travel as base64 text.
	/// </summary>
	public class TunnelTransporter : NetMessage
	{
		public const UInt16 ID = 14;

		private IPEndPoint _receiver = null;
		private byte[] _data = new byte[0];

		public TunnelTransporter(eOriginatorType originatorType, IPEndPoint receiver, byte[] data) : base(ID, originatorType)
		{
			_receiver = receiver;
			_data = data;
		}

		public TunnelTransporter(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddEndPoint(doc, parent, Xml.NODE_RECEIVER, _receiver);
			// Base64 lets arbitrary bytes sit in XML text; this data node is a child of the outer
			// data element.
			AddNode(doc, parent, Xml.NODE_DATA, Convert.ToBase64String(_data));
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_receiver = GetEndPoint(node, Xml.NODE_RECEIVER);
			// A missing node gives an empty array; malformed base64 throws and leaves IsValid
			// false.
			_data = Convert.FromBase64String(Util.GetXmlNodeData(node, Xml.NODE_DATA));
		}

		public IPEndPoint Receiver
		{
			get{return _receiver;}
		}

		public byte[] Data
		{
			get{return _data;}
		}
	}
}
