/*
 * xUnit tests of FenviVo.Common's data classes: XML round trips of UserInfo,
 * LocalStationParameters and Yield, plus the loading, saving and fallback of ServicePolicy and
 * PresenceServerSettings. They also cover the downloaded settings, country and server list files.
 * Each test writes its input through WriteTemp or a fresh GUID name, so no two tests share a file.
 */
using System;
using System.IO;
using System.Xml;
using FenviVo.Common;
using Xunit;

namespace FenviVo.Tests
{
	public class CommonTests
	{
		private static string WriteTemp(string name, string text)
		{
			// The "N" format gives 32 hex digits with no hyphens; the caller's name is kept as the
			// suffix, so "policy.xml" becomes a unique name ending in policy.xml.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void UserInfoRoundTrip()
		{
			UserInfo u = new UserInfo("ann@members.example", "pw", UserInfo.eLevel.lSystemAdmin, UserInfo.eAccessType.aPublic,
				UserInfo.eServiceType.sPremium, Guid.NewGuid(), new DateTime(2020, 1, 2), TimeSpan.FromDays(30),
				"Ann", "Lee", "ann@x.example", UserInfo.eGender.gFemale, "Chile");
			u.AccountStatus = eUserAccountStatus.sAboutToExpire;
			u.SessionCount = 7;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r/>");
			Assert.True(u.ToXmlNode(doc, doc.DocumentElement));
			// ToXmlNode appended the user as the first child of the <r/> root, so
			// FirstChild.OuterXml is exactly the user's XML, which the string constructor parses
			// back.
			UserInfo v = new UserInfo(doc.DocumentElement.FirstChild.OuterXml);
			Assert.Equal(u.ToString(), v.ToString());
			Assert.Equal(u.ServiceType, v.ServiceType);
			Assert.Equal(u.SessionCount, v.SessionCount);
			Assert.Equal(u.RegistrationDate, v.RegistrationDate);

			// a copy, and an update, keep the service type (and the copy the session count)
			UserInfo copy = new UserInfo(u);
			Assert.Equal(UserInfo.eServiceType.sPremium, copy.ServiceType);
			Assert.Equal(7ul, copy.SessionCount);
			UserInfo updated = new UserInfo();
			Assert.True(updated.Update(u));
			// Update copies from u into an empty UserInfo and is expected to report true.
			Assert.Equal(UserInfo.eServiceType.sPremium, updated.ServiceType);
		}

		[Fact]
		public void ServicePolicyFromFileSaveAndFallback()
		{
			// The list is keyed by service type: a file without type 0 still maps 1 and 2 to their own limits.
			string file = WriteTemp("policy.xml", "<service_list>"
				+ "<yield service_type=\"1\"><simult_broad>4</simult_broad><simult_watch>6</simult_watch><max_bitrate>256</max_bitrate></yield>"
				+ "<yield service_type=\"2\"><simult_broad>8</simult_broad><simult_watch>9</simult_watch><max_bitrate>512</max_bitrate></yield>"
				+ "</service_list>");
			ServicePolicy policy = new ServicePolicy(file);
			// The test expects sAdvanced to read the type 1 entry and sPremium the type 2 entry.
			Yield y = policy.GetYield(UserInfo.eServiceType.sAdvanced);
			Assert.Equal(new[] {4, 6, 256}, new[] {y.SimultaneousBroadcast, y.SimultaneousWatch, y.MaximumBitrate});
			y = policy.GetYield(UserInfo.eServiceType.sPremium);
			Assert.Equal(new[] {8, 9, 512}, new[] {y.SimultaneousBroadcast, y.SimultaneousWatch, y.MaximumBitrate});
			// The file has no type 0 entry, so sBasic gets the default limits 1, 1 and 56, the
			// same bitrate the built-in fallback gives basic below.
			y = policy.GetYield(UserInfo.eServiceType.sBasic);
			Assert.Equal(new[] {1, 1, 56}, new[] {y.SimultaneousBroadcast, y.SimultaneousWatch, y.MaximumBitrate});

			string saved = file + ".saved";
			Assert.True(policy.Save(saved));
			ServicePolicy reloaded = new ServicePolicy(saved);
			// Save writes only the two tiers that were read, so the reloaded list has 2 types, not
			// the 3 built-in ones.
			Assert.Equal(2, reloaded.ServiceTypes.Count);
			Assert.Equal(256, reloaded.GetYield(UserInfo.eServiceType.sAdvanced).MaximumBitrate);
			Assert.Equal(512, reloaded.GetYield(UserInfo.eServiceType.sPremium).MaximumBitrate);

			// An unreadable list falls back to the three built-in tiers.
			ServicePolicy fallback = new ServicePolicy(WriteTemp("bad.xml", "<service_list><yield"));
			Assert.Equal(3, fallback.ServiceTypes.Count);
			Assert.Equal(56, fallback.GetYield(UserInfo.eServiceType.sBasic).MaximumBitrate);
			Assert.Equal(2, fallback.GetYield(UserInfo.eServiceType.sAdvanced).SimultaneousBroadcast);
			Assert.Equal(150, fallback.GetYield(UserInfo.eServiceType.sPremium).MaximumBitrate);
		}

		[Fact]
		public void DownloadedSettingsCountriesAndServers()
		{
			ClientSettings cs = new ClientSettings(WriteTemp("cs.xml", "<settings><ping_freq>500</ping_freq>"
				+ "<server_absence_timeout>3000</server_absence_timeout><support_email>s@x.example</support_email></settings>"));
			Assert.Equal(500, cs.PingFreq);
			Assert.Equal(3000, cs.ServerAbsenceTimeout);
			Assert.Equal("s@x.example", cs.SupportEmail);
			// HelpUrl is not in the file, yet a fixed address is expected, so it comes from a
			// built-in value.
			Assert.Equal("http://www.camservice.example/help/grabber.html", cs.HelpUrl);

			CountryListResolver countries = new CountryListResolver(WriteTemp("c.xml",
				"<countries><country_list><country>Peru</country><country>Chile</country></country_list></countries>"));
			// The countries come back in file order, Peru before Chile, and are compared as
			// objects through ToArray.
			Assert.Equal(new object[] {"Peru", "Chile"}, countries.CountryList.ToArray());

			string ip = WriteTemp("ip.xml", "<servers><server>"
				+ "<presence><ip><address>127.0.0.1</address><port>15000</port></ip></presence>"
				+ "<media><ip><address>127.0.0.1</address><port>8080</port></ip></media></server></servers>");
			// Each IP entry prints as address:port, built from the address and port nodes of the
			// matching section.
			Assert.Equal("127.0.0.1:15000", new PresenceServer(ip).IP[0].ToString());
			Assert.Equal("127.0.0.1:8080", new MediaServer(ip).IP[0].ToString());
			// A missing file leaves IP null rather than an empty list.
			Assert.Null(new PresenceServer(ip + ".missing").IP);
		}

		[Fact]
		public void PresenceServerSettingsFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			PresenceServerSettings s = new PresenceServerSettings(file);
			// With no file, Load still succeeds, writes the file and keeps the default presence
			// port 15000.
			Assert.True(s.Load());
			Assert.True(File.Exists(file));
			Assert.Equal(15000, s.PresencePort);

			s.PresencePort = 16000;
			s.MinGrabberVersion = new Version(2, 3);
			s.NotificationType = PresenceServerSettings.NOTIFICATION_SERVER_STARTED | PresenceServerSettings.NOTIFICATION_GRABBER_ACTIVATED;
			Assert.True(s.Save());
			PresenceServerSettings t = new PresenceServerSettings(file);
			Assert.True(t.Load());
			Assert.Equal(16000, t.PresencePort);
			Assert.Equal(new Version(2, 3), t.MinGrabberVersion);
			// 33 is the bitwise OR of the two flags set above, read back unchanged.
			Assert.Equal(33ul, t.NotificationType);

			PresenceServerSettings u = new PresenceServerSettings(file + ".2");
			// Only dedicated_port is given, so the presence port and notification type keep their
			// defaults, 15000 and 0.
			Assert.True(u.LoadFromXml("<presence_server><dedicated_port>17000</dedicated_port></presence_server>"));
			Assert.Equal(17000, u.DedicatedPort);
			Assert.Equal(15000, u.PresencePort);
			Assert.Equal(0ul, u.NotificationType);
			// Reinit from another settings object takes its presence port, 16000, and reports
			// true; passing u to itself is expected to report false.
			Assert.True(u.Reinit(t));
			Assert.Equal(16000, u.PresencePort);
			Assert.False(u.Reinit(u));
		}

		[Fact]
		public void StationParametersAndYieldRoundTrip()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r/>");
			Assert.True(new LocalStationParameters("ann", "host1", "10.1.2.3").ToXmlNode(doc, doc.DocumentElement));
			Assert.True(new Yield(4, 5, 120).ToXmlNode(doc, doc.DocumentElement, UserInfo.eServiceType.sPremium));

			// The two nodes were appended in order, so child 0 is the station parameters and child
			// 1 the yield.
			LocalStationParameters p = new LocalStationParameters(doc.DocumentElement.ChildNodes[0].OuterXml);
			Assert.Equal("ann/host1/10.1.2.3", p.ToString());
			Yield y = new Yield(doc.DocumentElement.ChildNodes[1].OuterXml);
			Assert.Equal(4, y.SimultaneousBroadcast);
			Assert.Equal(5, y.SimultaneousWatch);
			Assert.Equal(120, y.MaximumBitrate);
			// An unparsable yield keeps the default bitrate 56.
			Assert.Equal(56, new Yield("<yield").MaximumBitrate);
		}
	}
}
