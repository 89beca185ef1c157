/*
 * Maps each service type to a Yield read from an XML policy at a URL. The constructors load the
 * policy once, and any failure while loading replaces the whole map with three built-in entries.
 * GetYield looks up one entry, and Save writes the map back to a file.
 */
namespace FenviVo.Common
{
	using System;
	using System.Collections;
	using FenviVo.Generic;

	public class ServicePolicy
	{
		/// <summary>
		/// Keyed by service type, so Save writes the entries in key order.
		/// </summary>
		private System.Collections.SortedList _serviceTypes = 
			new System.Collections.SortedList();
		private string _url = "http://www.streamhost.example/sys/service_policy.xml";

		public ServicePolicy(string url)
		{
			if (null != url && (!url.Equals("")))
				_url = url;
			LoadPolicy();
		}

		public ServicePolicy() 
		{
			LoadPolicy();
		}

		private void LoadPolicy()
		{
			_serviceTypes.Clear();
			try 
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
				readerSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(_url, readerSettings))
				{
					xmlDoc.Load(reader);
				}
				// get all "yield" nodes
				int serviceType;
				Yield yield;
				// Reads only direct children of the root named yield and skips other elements;
				// each Yield is built from its element's markup.
				foreach(System.Xml.XmlNode node in xmlDoc.DocumentElement.ChildNodes)
				{
					if (node.Name.Equals("yield"))
					{
						// A yield element without a service_type attribute is keyed as sBasic. A
						// repeated key makes Add throw, and the whole policy then falls back to
						// the defaults.
						serviceType = Util.GetXmlNodeAttributeValue(node, "service_type", (int)UserInfo.eServiceType.sBasic);
						yield = new Yield(node.OuterXml);
						_serviceTypes.Add((UserInfo.eServiceType)serviceType, yield);
					}
				}
			} 
			catch (Exception e) 
			{
				// Clear discards any entries added before the failure.
				CreateDefaultPolicy();
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
		}

		private void CreateDefaultPolicy()
		{
			_serviceTypes.Clear();
			_serviceTypes.Add(UserInfo.eServiceType.sBasic, new Yield(1, 1, 56));
			_serviceTypes.Add(UserInfo.eServiceType.sAdvanced, new Yield(2, 2, 100));
			_serviceTypes.Add(UserInfo.eServiceType.sPremium, new Yield(5, 5, 150));
		}

		public bool Save(string file)
		{
			bool result = false;
			try 
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.LoadXml("<service_list></service_list>");
				// Each entry appends its own element under service_list, tagged with its service
				// type.
				foreach(int serviceType in _serviceTypes.Keys)
				{
					((Yield)_serviceTypes[(UserInfo.eServiceType)serviceType]).ToXmlNode(doc, doc.DocumentElement, (UserInfo.eServiceType)serviceType);
				}
				using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(file, System.Text.UTF8Encoding.UTF8))
				{
					doc.Save(writer);
				}
				result = true;
			} 
			catch (Exception e) 
			{
				Logger.WriteLog(e.Message, Logger.LL_ERROR);
				Logger.WriteLog(e.StackTrace, Logger.LL_ERROR);
			}
			return result;
		}

		public Yield GetYield(UserInfo.eServiceType serviceType)
		{
			try 
			{
				// A missing key gives index -1, GetByIndex throws, and the caller gets a new
				// default Yield instead.
				return (Yield)_serviceTypes.GetByIndex(_serviceTypes.IndexOfKey(serviceType));
			} 
			catch (Exception) {}
			return new Yield();
		}
		
		public System.Collections.SortedList ServiceTypes
		{
			get { return _serviceTypes; }
			// The setter swaps the whole map, and GetYield and Save then use it; it is not
			// reloaded from the URL.
			set { _serviceTypes = value; }
		}
	}
}
