using System;
using System.Net;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// Remote start (mOn) or stop (mOff) of one grabber, named by its Guid, with the capture flag
	/// and the endpoint of the one who asked, who gets the answer.
	/// </summary>
	public class GrabberActivationReq : NetMessage
	{
		public const UInt16 ID = 11;

		private string _grabber = "";
		private eMode _mode = eMode.mOff;
		private bool _capture = false;
		private IPEndPoint _originatorIP = null;

		public GrabberActivationReq(eOriginatorType originatorType, string grabber, eMode mode, bool capture, IPEndPoint originatorIP) : base(ID, originatorType)
		{
			_grabber = grabber;
			_mode = mode;
			_capture = capture;
			_originatorIP = originatorIP;
		}

		public GrabberActivationReq(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_GRABBER, _grabber);
			AddNode(doc, parent, Xml.NODE_MODE, ((int)_mode).ToString());
			AddNode(doc, parent, Xml.NODE_CAPTURE, _capture.ToString());
			AddEndPoint(doc, parent, Xml.NODE_SENDER, _originatorIP);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_grabber = Util.GetXmlNodeData(node, Xml.NODE_GRABBER);
			_mode = (eMode)GetInt(node, Xml.NODE_MODE);
			_capture = bool.Parse(Util.GetXmlNodeData(node, Xml.NODE_CAPTURE));
			_originatorIP = GetEndPoint(node, Xml.NODE_SENDER);
		}

		public string Grabber
		{
			get{return _grabber;}
		}

		public eMode Mode
		{
			get{return _mode;}
		}

		public bool Capture
		{
			get{return _capture;}
		}

		public IPEndPoint OriginatorIP
		{
			get{return _originatorIP;}
		}
	}
}
