/*
 * Fetches a list of country names from an XML document at a URL when it is constructed, keeping
 * the default address for a null or empty url, and exposes the result as an ArrayList of strings.
 */
using System;
using System.Xml;
using System.Collections;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class CountryListResolver
	{
		#region Constructors
		public CountryListResolver(string url)
		{
			if(url != null && !url.Equals(""))
				_url = url;
			Resolve();
		}

		public CountryListResolver()
		{
			Resolve();
		}
		#endregion

		#region Internal countrylist calculation
		protected bool Resolve()
		{
			bool res = false;
			// Cleared first, so a failed load leaves an empty list rather than stale entries.
			_countryList.Clear();
			try
			{
				XmlDocument doc = new XmlDocument();

				XmlReaderSettings readerSettings = new XmlReaderSettings();
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				using(XmlReader reader = XmlReader.Create(_url, readerSettings))
					doc.Load(reader);
				XmlNode listNode = Util.GetXmlNode(doc, NODE_COUNTRY_LIST);

				// Takes the inner text of every child of the list node, whatever its element name.
				foreach(XmlNode n in listNode.ChildNodes)
					_countryList.Add(n.InnerText);

				Logger.WriteLog(string.Format("CountryList resolver found {0} countries", _countryList.Count), Logger.LL_INFO);
				res = true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_ERROR);
				Logger.WriteLog(ex.StackTrace, Logger.LL_ERROR);
			}
			return res;
		}

		#endregion

		#region Internal fields

		protected const string NODE_COUNTRY_LIST					= "country_list";
		protected const string NODE_COUNTRY							= "country";

		protected string _url					= "http://www.camservice.example/sys/countries.xml";
		protected ArrayList _countryList		= new ArrayList();
		#endregion

		#region Public properties
		/// <summary>
		/// Returns the live list, so a caller's changes alter this resolver's contents.
		/// </summary>
		public ArrayList CountryList
		{
			get{return _countryList;}
		}
		#endregion
	}
}
