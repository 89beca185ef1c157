/*
 * Builds and reads the activation report: alias, activation type, mode and bitrate each become one
 * child node of the data element. The enums are written as integers and parsed back with GetInt,
 * so any missing or non-numeric numeric field throws inside NetMessage's constructor and the
 * message stays invalid.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Tells the presence server that a grabber was switched on or off, locally or remotely, and
	/// at which bitrate.
	/// </summary>
	public class GrabberActivationReport : NetMessage
	{
		public const UInt16 ID = 13;

		private string _alias = "";
		private eActivationType _activationType = eActivationType.aLocal;
		private eMode _mode = eMode.mOff;
		private int _bitrate = 0;

		public GrabberActivationReport(eOriginatorType originatorType, string alias, eActivationType activationType, eMode mode, int bitrate) : base(ID, originatorType)
		{
			_alias = alias;
			_activationType = activationType;
			_mode = mode;
			_bitrate = bitrate;
		}

		public GrabberActivationReport(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_ALIAS, _alias);
			// Type and mode go out as their integer values; the receiver casts them back without
			// checking that they name enum members.
			AddNode(doc, parent, Xml.NODE_ACTIVATION_TYPE, ((int)_activationType).ToString());
			AddNode(doc, parent, Xml.NODE_MODE, ((int)_mode).ToString());
			AddNode(doc, parent, Xml.NODE_BITRATE, _bitrate.ToString());
		}

		protected override void FromXmlNode(XmlNode node)
		{
			// Only the alias may be missing: it reads back as an empty string.
			_alias = Util.GetXmlNodeData(node, Xml.NODE_ALIAS);
			_activationType = (eActivationType)GetInt(node, Xml.NODE_ACTIVATION_TYPE);
			_mode = (eMode)GetInt(node, Xml.NODE_MODE);
			// A bitrate of 0, the field's default, is written and read back like any other value.
			_bitrate = GetInt(node, Xml.NODE_BITRATE);
		}

		public string Alias
		{
			get{return _alias;}
		}

		public eActivationType ActivationType
		{
			get{return _activationType;}
		}

		public eMode Mode
		{
			get{return _mode;}
		}

		public int Bitrate
		{
			get{return _bitrate;}
		}
	}
}
