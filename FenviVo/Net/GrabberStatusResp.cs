/*
 * Builds and reads the status answer: login and user, then one status node per GrabberStatus
 * inside a list node. ToXmlNode writes each status's fields in turn, and FromXmlNode rebuilds a
 * GrabberStatus for every status node, in document order. Booleans travel as "True"/"False", the
 * state as an integer and the Guid as its text. A missing Boolean, Guid or state in any entry
 * throws, and NetMessage's constructor then marks the whole message invalid.
 */
using System;
using System.Collections;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	/// <summary>
	/// A grabber's login and the status of each of its grabbers, sent to the user who asked.
	/// </summary>
	public class GrabberStatusResp : NetMessage
	{
		public const UInt16 ID = 10;

		private string _login = "";
		/// <summary>
		/// This initializer runs before the base constructor, so the list exists when FromXmlNode
		/// adds to it.
		/// </summary>
		private ArrayList _statuses = new ArrayList();
		private string _user = "";

		public GrabberStatusResp(eOriginatorType originatorType, string login, ArrayList statuses, string user) : base(ID, originatorType)
		{
			_login = login;
			// The caller's list is kept by reference; later changes to it show in Statuses and in
			// what Serialize writes.
			_statuses = statuses;
			_user = user;
		}

		public GrabberStatusResp(byte[] data) : base(ID, data) {}

		protected override void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			AddNode(doc, parent, Xml.NODE_LOGIN, _login);
			AddNode(doc, parent, Xml.NODE_USER, _user);
			// The list node is written even when there are no statuses, and an empty list reads
			// back as no entries.
			XmlNode list = AddNode(doc, parent, Xml.NODE_GRABBER_STATUS_LIST, "");
			foreach(GrabberStatus s in _statuses)
			{
				XmlNode node = AddNode(doc, list, Xml.NODE_GRABBER_STATUS, "");
				// A status with a null IP gets no IP node and reads back with a null IP.
				AddEndPoint(doc, node, Xml.NODE_IP, s.IP);
				AddNode(doc, node, Xml.NODE_HOST, s.Host);
				AddNode(doc, node, Xml.NODE_ALIAS, s.Alias);
				AddNode(doc, node, Xml.NODE_GRABBER, s.Grabber);
				AddNode(doc, node, Xml.NODE_ENC_PROFILE, s.EncoderProfile);
				AddNode(doc, node, Xml.NODE_PUB_POINT, s.PublishingPoint);
				AddNode(doc, node, Xml.NODE_ON, s.On);
				AddNode(doc, node, Xml.NODE_OFF, s.Off);
				// bool.ToString gives "True" or "False", the forms bool.Parse reads back.
				AddNode(doc, node, Xml.NODE_ALWAYS_ON, s.AlwaysOn.ToString());
				AddNode(doc, node, Xml.NODE_STATE, ((int)s.State).ToString());
				AddNode(doc, node, Xml.NODE_GUID, s.Guid.ToString());
				AddNode(doc, node, Xml.NODE_CAPTURE, s.Capture.ToString());
				AddNode(doc, node, Xml.NODE_DESCRIPTION, s.ErrorDescription);
			}
		}

		protected override void FromXmlNode(XmlNode node)
		{
			_login = Util.GetXmlNodeData(node, Xml.NODE_LOGIN);
			_user = Util.GetXmlNodeData(node, Xml.NODE_USER);
			// The path is relative to the data element, so only statuses under its own list node
			// are read.
			foreach(XmlNode s in node.SelectNodes(Xml.NODE_GRABBER_STATUS_LIST + "/" + Xml.NODE_GRABBER_STATUS))
			{
				// new Guid and bool.Parse throw on an empty string, so each status needs its Guid,
				// always-on and capture nodes.
				_statuses.Add(new GrabberStatus(GetEndPoint(s, Xml.NODE_IP),
					Util.GetXmlNodeData(s, Xml.NODE_HOST),
					Util.GetXmlNodeData(s, Xml.NODE_ALIAS),
					Util.GetXmlNodeData(s, Xml.NODE_GRABBER),
					Util.GetXmlNodeData(s, Xml.NODE_ENC_PROFILE),
					Util.GetXmlNodeData(s, Xml.NODE_PUB_POINT),
					Util.GetXmlNodeData(s, Xml.NODE_ON),
					Util.GetXmlNodeData(s, Xml.NODE_OFF),
					bool.Parse(Util.GetXmlNodeData(s, Xml.NODE_ALWAYS_ON)),
					(eGrabberState)GetInt(s, Xml.NODE_STATE),
					new Guid(Util.GetXmlNodeData(s, Xml.NODE_GUID)),
					bool.Parse(Util.GetXmlNodeData(s, Xml.NODE_CAPTURE)),
					Util.GetXmlNodeData(s, Xml.NODE_DESCRIPTION)));
			}
		}

		public string Login
		{
			get{return _login;}
		}

		public ArrayList Statuses
		{
			get{return _statuses;}
		}

		public string User
		{
			get{return _user;}
		}
	}
}
