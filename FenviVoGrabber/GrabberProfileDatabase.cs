/*
 * Reads and writes grabber profiles as grabber_profile elements under a fenvivo root in one XML
 * file. Load turns each element into a GrabberProfile and takes the bitrate key from the stored
 * encoder profile name. Save rebuilds the whole file from a list and stores only alias, encoder
 * profile, save_capture, capture_dir and grabber.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Provide methods to load from and save to a xml encoder profile 
	/// definition file.
	/// </summary>
	public class GrabberProfileDatabase
	{
		private const string NODE_FENVIVO = @"fenvivo";
		private const string NODE_GRABBER_PROFILE = @"grabber_profile";
		private const string NODE_ALIAS = @"alias";
		private const string NODE_ENCODER_PROFILE = @"encoder_profile";
		private const string NODE_GRABBER = @"grabber";
		private const string NODE_ON = @"on";
		private const string NODE_OFF = @"off";
		private const string NODE_ALWAYS_ON = @"always_on";
		private const string NODE_SAVE_CAPTURE= @"save_capture";
		private const string NODE_CAPTURE_DIR = @"capture_dir";

		private string _file = "";

		public GrabberProfileDatabase(string file)
		{
			_file = file;
		}

		/// <summary>
		/// Load the encoder profile list from xml encoder profile definition file
		/// </summary>
		/// <returns>a List of GrabberProfile objects</returns>
		public ArrayList Load()
		{
			ArrayList list = new ArrayList();
			// A missing file gives an empty list; a file that fails to load is reported on the
			// console and also gives an empty list.
			if(File.Exists(_file))
			{
				try{
					XmlDocument theDoc = new XmlDocument(); 
					// With no resolver set, loading does not fetch external DTDs or entities.
					theDoc.XmlResolver = null;
					theDoc.Load(_file);
					XmlNodeList theNodeList = theDoc.SelectNodes(string.Format("/{0}/{1}", NODE_FENVIVO, NODE_GRABBER_PROFILE));
					foreach (XmlNode grabberNode in theNodeList)
					{
						// a broken profile is left out, and the ones after it are still read
						try{
							// The KeyValue key is the bitrate as text ("-1" when the name holds
							// none), and its value is the full profile name. A missing or
							// non-boolean save_capture makes Boolean.Parse throw, which drops only
							// this profile.
							string profile = GetXmlNodeData(grabberNode, NODE_ENCODER_PROFILE);
							list.Add(new GrabberProfile(
								GetXmlNodeData(grabberNode, NODE_ALIAS), 
								new KeyValue(Grabber.ExtractProfileBitrate(profile).ToString(), profile),
								Boolean.Parse(GetXmlNodeData(grabberNode, NODE_SAVE_CAPTURE)),
								GetXmlNodeData(grabberNode, NODE_CAPTURE_DIR),
								GetXmlNodeData(grabberNode, NODE_GRABBER)));
						}catch(Exception e){Console.WriteLine("### " + e.Message);}
						}
				}catch(Exception e){Console.WriteLine("### " + e.Message);}
			}
			return list;
		}

		public bool Save(ArrayList profiles)
		{
			bool bOk;

			try
			{
				XmlDocument doc = new XmlDocument();
				// Starts from an empty root, so the written file holds exactly the given profiles.
				doc.LoadXml(string.Format("<{0}></{0}>", NODE_FENVIVO));
				
				foreach (GrabberProfile profile in profiles)
				{
					XmlElement nodeProfile = doc.CreateElement(NODE_GRABBER_PROFILE);
					doc.DocumentElement.AppendChild(nodeProfile);

					XmlNode nodeParent = nodeProfile; 
					XmlElement nodeAlias = doc.CreateElement(NODE_ALIAS);
					nodeAlias.InnerText = profile.Alias;
					nodeParent.AppendChild(nodeAlias);

					XmlElement	nodeEncoderProfile = doc.CreateElement(NODE_ENCODER_PROFILE);
					nodeEncoderProfile.InnerText = profile.EncoderProfile.Value;
					nodeParent.AppendChild(nodeEncoderProfile);

					XmlElement	nodeSaveCapture = doc.CreateElement(NODE_SAVE_CAPTURE);
					// Boolean ToString writes True or False, which Boolean.Parse in Load reads
					// back.
					nodeSaveCapture.InnerText = profile.SaveCapture.ToString();
					nodeParent.AppendChild(nodeSaveCapture);

					XmlElement	nodeCaptureDir = doc.CreateElement(NODE_CAPTURE_DIR);
					nodeCaptureDir.InnerText = profile.CaptureDir;
					nodeParent.AppendChild(nodeCaptureDir);

					XmlElement	nodeGrabber = doc.CreateElement(NODE_GRABBER);
					nodeGrabber.InnerText = profile.Grabber;
					nodeParent.AppendChild(nodeGrabber);
				}

				// Overwrites the file as UTF-8; any failure above or here makes Save return false.
				XmlTextWriter writer = new XmlTextWriter(_file, Encoding.UTF8);
				
				doc.Save(writer);
				writer.Close();
				bOk = true;
			}catch(Exception e){Console.WriteLine("### " + e.Message); bOk = false;}
			
			return bOk;
		}
		
		/// <summary>
		/// Returns the inner text of the one child matching nodePath, or an empty string when no
		/// child or several children match.
		/// </summary>
		private string GetXmlNodeData(XmlNode doc, string nodePath)
		{
			string link = "";
			XmlNodeList list = doc.SelectNodes(nodePath);
			if(list != null && list.Count == 1)
			{
				link = list.Item(0).InnerText;
			}
			return link;
		}
	}
}
