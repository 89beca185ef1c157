/*
 * Holds a station's user, host and IP as plain strings and converts them to and from XML.
 * ToXmlNode writes a local_station_params element, and passing that element's XML text to the
 * string constructor reads the values back.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class LocalStationParameters
	{
		public LocalStationParameters(string user, string host, string ip)
		{
			_user = user;
			_host = host;
			_ip = ip;
		}

		public LocalStationParameters(string xml)
		{
			FromXmlNode(xml);
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				// The root is appended to parent before its children are built, so a failure later
				// on leaves a partial element in the document.
				XmlNode root = doc.CreateElement("local_station_params");
				parent.AppendChild(root);

				XmlNode n = null;

				n= doc.CreateElement("user");
				n.InnerText = _user;
				root.AppendChild(n);

				n= doc.CreateElement("host");
				n.InnerText = _host;
				root.AppendChild(n);

				n= doc.CreateElement("ip");
				n.InnerText = _ip;
				root.AppendChild(n);

				return true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
				return false;
			}
		}

		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver set, parsing won't fetch external entities or DTDs.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				// Values come from children of the document's first node; fields not reached
				// before an exception keep their empty defaults.
				_user		= Util.GetXmlNodeData(doc.FirstChild, "user");
				_host		= Util.GetXmlNodeData(doc.FirstChild, "host");
				_ip			= Util.GetXmlNodeData(doc.FirstChild, "ip");
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
			}
		}

		#region Internals
		private string _user = "";
		private string _host = "";
		private string _ip = "";
		#endregion

		#region Properties
		public string User
		{
			get{return _user;}
		}

		public string Host
		{
			get{return _host;}
		}

		public string IP
		{
			get{return _ip;}
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}/{2}", _user, _host, _ip);
		}
		#endregion
	}
}
