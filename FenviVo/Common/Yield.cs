/*
 * Holds three yield limits, simultaneous broadcasts, simultaneous watches and maximum bitrate,
 * defaulting to 1, 1 and 56, and reads and writes them as a yield element. FromXmlNode loads them
 * from text and falls back to all three defaults on any failure; ToXmlNode tags the element with a
 * service type the caller passes in, which this class neither stores nor reads back.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for Yield.
	/// </summary>
	public class Yield
	{
		/// <summary>
		/// These defaults are repeated in CreateDefaultYield; change both together.
		/// </summary>
		private int _simultaneousBroadcast = 1;
		private int _simultaneousWatch = 1;
		private int _maximumBitrate = 56;

		public Yield(int simultaneousBroadcast, int simultaneousWatch, int maximumBitrate)
		{
			_simultaneousBroadcast = simultaneousBroadcast;
			_simultaneousWatch = simultaneousWatch;
			_maximumBitrate = maximumBitrate;
		}

		public Yield(string xml)
		{
			FromXmlNode(xml);
		}

		private void CreateDefaultYield()
		{
			_simultaneousBroadcast = 1;
			_simultaneousWatch = 1;
			_maximumBitrate = 56;
		}

		public Yield()
		{
			CreateDefaultYield();
		}

		/// <summary>
		/// Reads the three children of the document's first child node, passing each field's
		/// current value as the extra argument; any exception resets all three to the defaults,
		/// even those already read.
		/// </summary>
		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);

				_simultaneousBroadcast = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_SIMULTANEOUS_BROADCAST, _simultaneousBroadcast);
				_simultaneousWatch = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_SIMULTANEOUS_WATCH, _simultaneousWatch);
				_maximumBitrate = Util.GetXmlNodeData(doc.FirstChild, Xml.NODE_MAX_BITRATE, _maximumBitrate);					
			}
			catch(Exception ex)
			{
				CreateDefaultYield();
				Logger.WriteLog(ex.Message);
				Logger.WriteLog(ex.StackTrace);
			}
		}

		/// <summary>
		/// The service type goes in an attribute as its int value, e.g. sPremium as "2"; the
		/// element is attached before its children, so a failure leaves it partly filled.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent, UserInfo.eServiceType serviceType)
		{
			try
			{
				XmlElement yieldNode = doc.CreateElement(Xml.NODE_YIELD);
				yieldNode.SetAttribute(Xml.NODE_SERVICE_TYPE, ((int)serviceType).ToString());
				parent.AppendChild(yieldNode);

                XmlNode subNode = null;

                // simultaneous broadcast
                subNode = doc.CreateElement(Xml.NODE_SIMULTANEOUS_BROADCAST);
                subNode.InnerText = _simultaneousBroadcast.ToString();
                yieldNode.AppendChild(subNode);

                // simultaneous watch
                subNode = doc.CreateElement(Xml.NODE_SIMULTANEOUS_WATCH);
                subNode.InnerText = _simultaneousWatch.ToString();
                yieldNode.AppendChild(subNode);

                // Maximum bitrate
                subNode = doc.CreateElement(Xml.NODE_MAX_BITRATE);
                subNode.InnerText = _maximumBitrate.ToString();
                yieldNode.AppendChild(subNode);

				return true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message);
				Logger.WriteLog(ex.StackTrace);
				return false;
			}
		}

		public int SimultaneousBroadcast
		{
			get
			{
				return _simultaneousBroadcast;
			}
		}

		public int SimultaneousWatch
		{
			get
			{
				return _simultaneousWatch;
			}
		}

		public int MaximumBitrate
		{
			get
			{
				return _maximumBitrate;
			}
		}
	}
}
