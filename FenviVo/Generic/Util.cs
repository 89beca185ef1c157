using System;
using System.Xml;

namespace FenviVo.Generic
{
	/// <summary>
	/// XML reading and small conversions shared by the library and the program.
	/// </summary>
	public class Util
	{
		/// <summary>
		/// The text of the node at path (XPath, relative to node or from the document's root);
		/// an empty string when there is none.
		/// </summary>
		public static string GetXmlNodeData(XmlNode node, string path)
		{
			return GetXmlNodeData(node, path, "");
		}

		public static string GetXmlNodeData(XmlNode node, string path, string defaultValue)
		{
			XmlNode n = (node == null) ? null : node.SelectSingleNode(path);
			return (n == null) ? defaultValue : n.InnerText;
		}

		/// <summary>
		/// The numeric overloads give the default when the node is missing or its text is no
		/// number of that type.
		/// </summary>
		public static int GetXmlNodeData(XmlNode node, string path, int defaultValue)
		{
			int value;
			return int.TryParse(GetXmlNodeData(node, path), out value) ? value : defaultValue;
		}

		public static ushort GetXmlNodeData(XmlNode node, string path, ushort defaultValue)
		{
			ushort value;
			return ushort.TryParse(GetXmlNodeData(node, path), out value) ? value : defaultValue;
		}

		public static ulong GetXmlNodeData(XmlNode node, string path, ulong defaultValue)
		{
			ulong value;
			return ulong.TryParse(GetXmlNodeData(node, path), out value) ? value : defaultValue;
		}

		/// <summary>
		/// The first element of that name anywhere in the document, or null.
		/// </summary>
		public static XmlNode GetXmlNode(XmlDocument doc, string name)
		{
			XmlNodeList list = doc.GetElementsByTagName(name);
			return (list.Count > 0) ? list[0] : null;
		}

		public static int GetXmlNodeAttributeValue(XmlNode node, string attribute, int defaultValue)
		{
			int value;
			XmlAttribute a = (node.Attributes == null) ? null : node.Attributes[attribute];
			return (a != null && int.TryParse(a.Value, out value)) ? value : defaultValue;
		}

		public static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		public static int SystemDateTimeTicksToMs(long ticks)
		{
			return (int)(ticks / TimeSpan.TicksPerMillisecond);
		}
	}
}
