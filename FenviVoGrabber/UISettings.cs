using System;
using System.IO;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// The window's own settings, kept in an XML file: the time format of the status log.
	/// </summary>
	public class UISettings
	{
		private const string DEFAULT_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

		private string _fileName = "";
		private string _timeFormat = DEFAULT_TIME_FORMAT;

		public UISettings(string file)
		{
			_fileName = file;
		}

		/// <summary>
		/// With no file yet, one is written from the defaults.
		/// </summary>
		public bool Load()
		{
			if(!File.Exists(_fileName))
				return Save();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(_fileName);
				_timeFormat = Util.GetXmlNodeData(doc, "/grabber_ui/time_format", DEFAULT_TIME_FORMAT);
				return true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_GRABBER);
				Logger.WriteLog(ex.StackTrace, Logger.LL_GRABBER);
			}
			return false;
		}

		public bool Save()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<grabber_ui></grabber_ui>");
				XmlNode node = doc.CreateElement("time_format");
				node.InnerText = _timeFormat;
				doc.DocumentElement.AppendChild(node);
				doc.Save(_fileName);
				return true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LL_GRABBER);
				Logger.WriteLog(ex.StackTrace, Logger.LL_GRABBER);
			}
			return false;
		}

		public string TimeFormat
		{
			get{return _timeFormat;}
			set{_timeFormat = value;}
		}
	}
}
