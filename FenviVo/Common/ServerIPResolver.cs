/*
 * Finds a server's endpoints from an XML document read from a URL. A subclass sets the section
 * name (presence or media) and calls Resolve from its constructor. Resolve looks up the host name
 * listed under that section in DNS and pairs each address with the listed port. Callers read the
 * result through IP.
 */
namespace FenviVo.Common
{
	using System;
	using System.Net;
	using FenviVo.Generic;

	public abstract class ServerIPResolver
	{
		protected const string NODE_SERVER = "server";
		protected const string NODE_PRESENCE = "presence";
		protected const string NODE_MEDIA = "media";
		protected const string NODE_IP = "ip";
		protected const string NODE_ADDRESS = "address";
		protected const string NODE_PORT = "port";

		/// <summary>
		/// Used unless the constructor receives a non-empty URL.
		/// </summary>
		protected string _url = "http://www.streamhost.example/sys/ip.xml";
		protected string _server = "";
		protected IPEndPoint[ ] _ip = null;

		protected ServerIPResolver(string url)
		{
			if (null != url && (!url.Equals("")))
				_url = url;
		}

		protected ServerIPResolver()
		{
			// nothing to initialize
		}

        protected bool Resolve()
		{
			bool result = false;
			try 
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
				readerSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(_url, readerSettings))
				{
					xmlDoc.Load(reader);
				}
				System.Xml.XmlNode node = Util.GetXmlNode(xmlDoc, PresenceServer.NODE_SERVER);
				// The path is built from the section name, as in presence/ip/address, so _server
				// must be set before Resolve runs.
				IPAddress[] addresses = Dns.GetHostByName(Util.GetXmlNodeData(node, _server + "/ip/address")).AddressList;
				_ip = new IPEndPoint[addresses.Length];
				for (int i = 0; i < _ip.Length; i++) 
				{
					// Every address gets the same port, so a host with two addresses yields two
					// endpoints. The array is assigned before the loop, so a bad port leaves it
					// partly filled and Resolve returns false.
					_ip[i] = new IPEndPoint(addresses[i], int.Parse(Util.GetXmlNodeData(node, _server + "/ip/port")));
					Console.WriteLine("IP resolver {0}: resolved - {1}", _server, _ip[i]);				}
				result = true;
			} 
			catch(Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return result;
		}

		/// <summary>
		/// Stays null when Resolve fails before the lookup. The subclass constructors discard
		/// Resolve's result, so callers check this property instead.
		/// </summary>
		public System.Net.IPEndPoint[ ] IP
		{
			get { return _ip; }
		}
	}

	public class PresenceServer : ServerIPResolver
	{
		public PresenceServer(string url) : base(url)
		{
			_server = PresenceServer.NODE_PRESENCE;
			this.Resolve();
		}

		public PresenceServer () 
		{
			_server = PresenceServer.NODE_PRESENCE;
			this.Resolve();
		}
	}

	public class MediaServer : ServerIPResolver
	{
		public MediaServer(string url) : base(url)
		{
			_server = NODE_MEDIA;
			this.Resolve();
		}

		public MediaServer () 
		{
			_server = NODE_MEDIA;
			this.Resolve();
		}
	}
}
