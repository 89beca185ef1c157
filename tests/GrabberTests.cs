/*
 * Checks how Grabber reads capture devices and encoder profiles from the WMENC_DEVICES and
 * WMENC_PROFILES variables, and how GrabberProfileDatabase writes profiles to an XML file and
 * reads them back. The variables are set before the enumerators are called, and the database test
 * writes to a new temp path each run.
 */
using System;
using System.Collections;
using System.IO;
using FenviVo.Generic;
using FenviVo.Grabber;
using Xunit;

namespace FenviVo.Tests
{
	using Grabber = FenviVo.Grabber.Grabber;

	public class GrabberTests
	{
		[Fact]
		public void EncoderDevicesAndProfiles()
		{
			Environment.SetEnvironmentVariable("WMENC_DEVICES", "Cam A;Cam B");
			Environment.SetEnvironmentVariable("WMENC_PROFILES", "Audio (20 Kbps);Video for LAN (100 Kbps);Video for dial-up (56 Kbps);"
				+ "Video alt (56 Kbps);Video for broadband (250 Kbps);Video no rate");
			Assert.Equal(new object[] {"Cam A", "Cam B"}, Grabber.EnumerateDevices().ToArray());
			SortedList profiles = Grabber.EnumerateProfiles();
			// Of the six names, only two rates come back as keys, sorted: 56 and 100. The audio,
			// 250 Kbps and rate-less names give no key, and for 56, which is named twice, the
			// first name is kept.
			Assert.Equal(new object[] {56, 100}, new ArrayList(profiles.Keys).ToArray());
			Assert.Equal("Video for dial-up (56 Kbps)", profiles[56]);

			Assert.Equal(300, Grabber.ExtractProfileBitrate("Video (300 Kbps)"));
			Assert.Equal(-1, Grabber.ExtractProfileBitrate("Video"));
			// A name with two rate groups gives -1, the same as a name with none, so only a single
			// bracketed rate counts.
			Assert.Equal(-1, Grabber.ExtractProfileBitrate("Video (30 Kbps) (40 Kbps)"));
		}

		[Fact]
		public void ProfileDatabaseSaveAndLoad()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			GrabberProfileDatabase db = new GrabberProfileDatabase(file);
			ArrayList list = new ArrayList();
			list.Add(new GrabberProfile("Front door", new KeyValue("56", "Video for dial-up (56 Kbps)"), true, "/tmp/caps", "Cam A"));
			list.Add(new GrabberProfile("Back", new KeyValue("100", "Video for LAN (100 Kbps)"), false, "", "Cam B"));
			Assert.True(db.Save(list));

			ArrayList back = db.Load();
			Assert.Equal(2, back.Count);
			GrabberProfile p = (GrabberProfile)back[0];
			Assert.Equal(new object[] {"Front door", "56", "Video for dial-up (56 Kbps)", true, "/tmp/caps", "Cam A"},
				new object[] {p.Alias, p.EncoderProfile.Key, p.EncoderProfile.Value, p.SaveCapture, p.CaptureDir, p.Grabber});
			Assert.Equal("100", ((GrabberProfile)back[1]).EncoderProfile.Key);
			// Loading a file that does not exist gives an empty list.
			Assert.Empty(new GrabberProfileDatabase(file + ".none").Load());
		}
	}
}
