/*
 * Builds and reads a grabber's answer to an activation request: Guid text, state as an integer and
 * a description. Parsing happens inside NetMessage's constructor, which marks the message invalid
 * when the state cannot be read.
 */
using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// A grabber's answer to a GrabberActivationReq: its Guid, its state and, on error, why.
	/// </summary>
	public class GrabberActivationResp : NetMessage
	{
		public const UInt16 ID = 12;

		private string _grabber = "";
		private eGrabberState _state = eGrabberState.sIdle;
		private string _errorDescription = "";

		public GrabberActivationResp(eOriginatorType originatorType, string grabber, eGrabberState state, string errorDescription) : base(ID, originatorType)
		{
			_grabber = grabber;
			_state = state;
			_errorDescription = errorDescription;
		}

		public GrabberActivationResp(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_GRABBER, _grabber);
			// The state is sent as its integer value of eGrabberState.
			AddNode(doc, parent, Xml.NODE_STATE, ((int)_state).ToString());
			AddNode(doc, parent, Xml.NODE_DESCRIPTION, _errorDescription);
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_grabber = Util.GetXmlNodeData(node, Xml.NODE_GRABBER);
			// A missing or non-numeric state throws and leaves IsValid false.
			_state = (eGrabberState)GetInt(node, Xml.NODE_STATE);
			// Grabber and description read back as empty strings when absent.
			_errorDescription = Util.GetXmlNodeData(node, Xml.NODE_DESCRIPTION);
		}

		public string Grabber
		{
			get{return _grabber;}
		}

		public eGrabberState State
		{
			get{return _state;}
		}

		public string ErrorDescription
		{
			get{return _errorDescription;}
		}
	}
}
