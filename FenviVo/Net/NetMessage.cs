using System;
using System.Net;
using System.Text;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// A message between the grabber and the presence server. On the wire: the message's 2-byte ID,
	/// then the UTF-8 text of a data element holding the originator type, the timestamp ticks and
	/// the message's own fields.
	/// </summary>
	public abstract class NetMessage
	{
		private UInt16 _id = 0;
		protected eOriginatorType _originatorType = eOriginatorType.oUndefined;
		protected long _timestamp = DateTime.Now.Ticks;
		protected bool _isValid = false;

		protected NetMessage(UInt16 id, eOriginatorType originatorType)
		{
			_id = id;
			_originatorType = originatorType;
			_isValid = true;
		}

		/// <summary>
		/// Parses data; IsValid stays false when the ID is not this message's or the text does not
		/// fit.
		/// </summary>
		protected NetMessage(UInt16 id, byte[] data)
		{
			_id = id;
			try
			{
				if(ExtractID(data) == id)
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(Encoding.UTF8.GetString(data, 2, data.Length - 2));
					XmlNode node = doc.DocumentElement;
					if(node.Name.Equals(Xml.NODE_DATA))
					{
						_originatorType = (eOriginatorType)int.Parse(Util.GetXmlNodeData(node, Xml.NODE_TYPE));
						_timestamp = long.Parse(Util.GetXmlNodeData(node, Xml.NODE_TIMESTAMP));
						FromXmlNode(node);
						_isValid = true;
					}
				}
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
			}
		}

		/// <summary>
		/// The ID in the first two bytes; 0 when there are fewer.
		/// </summary>
		public static UInt16 ExtractID(byte[] data)
		{
			if(data == null || data.Length < 2)
				return 0;
			return BitConverter.ToUInt16(data, 0);
		}

		public byte[] Serialize()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode node = doc.CreateElement(Xml.NODE_DATA);
			doc.AppendChild(node);
			AddNode(doc, node, Xml.NODE_TYPE, ((int)_originatorType).ToString());
			AddNode(doc, node, Xml.NODE_TIMESTAMP, _timestamp.ToString());
			ToXmlNode(doc, node);

			byte[] text = Encoding.UTF8.GetBytes(doc.OuterXml);
			byte[] msg = new byte[text.Length + 2];
			Util.CopyArray(BitConverter.GetBytes(_id), 0, msg, 0, 2);
			Util.CopyArray(text, 0, msg, 2, text.Length);
			return msg;
		}

		protected abstract void ToXmlNode(XmlDocument doc, XmlNode parent);
		protected abstract void FromXmlNode(XmlNode node);

		#region XML helpers
		protected static XmlNode AddNode(XmlDocument doc, XmlNode parent, string name, string text)
		{
			XmlNode node = doc.CreateElement(name);
			node.InnerText = text;
			parent.AppendChild(node);
			return node;
		}

		/// <summary>
		/// A null endpoint writes nothing and reads back as null.
		/// </summary>
		protected static void AddEndPoint(XmlDocument doc, XmlNode parent, string name, IPEndPoint ep)
		{
			if(ep == null)
				return;
			XmlNode node = AddNode(doc, parent, name, "");
			AddNode(doc, node, Xml.NODE_ADDRESS, ep.Address.ToString());
			AddNode(doc, node, Xml.NODE_PORT, ep.Port.ToString());
		}

		protected static IPEndPoint GetEndPoint(XmlNode parent, string name)
		{
			XmlNode node = parent.SelectSingleNode(name);
			if(node == null)
				return null;
			return new IPEndPoint(IPAddress.Parse(Util.GetXmlNodeData(node, Xml.NODE_ADDRESS)),
				int.Parse(Util.GetXmlNodeData(node, Xml.NODE_PORT)));
		}

		protected static int GetInt(XmlNode parent, string name)
		{
			return int.Parse(Util.GetXmlNodeData(parent, name));
		}
		#endregion

		#region Properties
		public bool IsValid
		{
			get{return _isValid;}
		}

		public eOriginatorType OriginatorType
		{
			get{return _originatorType;}
		}

		public long Timestamp
		{
			get{return _timestamp;}
		}
		#endregion
	}
}
