/*
 * Round-trips each NetMessage subtype through Serialize and its byte-array constructor. It checks
 * the ID read from the bytes, validity, originator, timestamp and every field of the type. A
 * second test feeds the parsers bytes of another message type, short or truncated bytes, null and
 * hand-built payloads. These show that IsValid is false for all of them, and that a payload is two
 * ID bytes followed by UTF-8 text whose required fields must all be present.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using FenviVo.Common;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	public class MessageTests
	{
		/// <summary>
		/// One endpoint serves both as message content and as the expected value after parsing;
		/// nothing listens on it.
		/// </summary>
		private static IPEndPoint EP = new IPEndPoint(IPAddress.Loopback, 5555);

		/// <summary>
		/// Serializes msg and checks that the ID read back from the bytes equals id. It then parses
		/// the bytes with the given constructor and checks the common header fields. The parsed
		/// copy is returned so the caller can check the fields of its own type.
		/// </summary>
		private static T RoundTrip<T>(NetMessage msg, UInt16 id, Func<byte[], T> parse) where T : NetMessage
		{
			byte[] bytes = msg.Serialize();
			Assert.Equal(id, NetMessage.ExtractID(bytes));
			T back = parse(bytes);
			Assert.True(back.IsValid);
			Assert.Equal(msg.OriginatorType, back.OriginatorType);
			Assert.Equal(msg.Timestamp, back.Timestamp);
			return back;
		}

		[Fact]
		public void EveryMessageKeepsItsFields()
		{
			Ping p = RoundTrip(new Ping(eOriginatorType.oGrabber, "ann", new Version(1, 2)), Ping.ID, b => new Ping(b));
			Assert.Equal("ann", p.Login);
			Assert.Equal(new Version(1, 2), p.Version);

			PingReply pr = RoundTrip(new PingReply(eOriginatorType.oPresenceServer, 12345, eUserAccountStatus.sAboutToExpire,
				UserInfo.eServiceType.sPremium, eVersionUpdateStatus.vNewerRequired, true), PingReply.ID, b => new PingReply(b));
			// The second constructor argument is the timestamp, so 12345 must come back as given.
			Assert.Equal(12345, pr.Timestamp);
			Assert.Equal(eUserAccountStatus.sAboutToExpire, pr.UserAccountStatus);
			Assert.Equal(UserInfo.eServiceType.sPremium, pr.ServiceType);
			Assert.Equal(eVersionUpdateStatus.vNewerRequired, pr.VersionUpdate);
			Assert.True(pr.Authenticated);

			UserInfo user = new UserInfo("bob", "secret", Guid.NewGuid());
			user.Country = "Peru";
			RegistrationReq rq = RoundTrip(new RegistrationReq(eOriginatorType.oGrabber, user), RegistrationReq.ID, b => new RegistrationReq(b));
			// UserInfo is compared through ToString, so this check only covers what that string
			// includes, such as Country set above.
			Assert.Equal(user.ToString(), rq.User.ToString());
			AuthenticationReq aq = RoundTrip(new AuthenticationReq(eOriginatorType.oGrabber, user), AuthenticationReq.ID, b => new AuthenticationReq(b));
			// The password is carried in the request and must come back unchanged.
			Assert.Equal("secret", aq.User.Password);

			RegistrationResp rr = RoundTrip(new RegistrationResp(eOriginatorType.oPresenceServer, eUserAccountStatus.sExpired, "unpaid"),
				RegistrationResp.ID, b => new RegistrationResp(b));
			Assert.Equal(eUserAccountStatus.sExpired, rr.UserAccountStatus);
			Assert.Equal("unpaid", rr.ErrorDescription);
			AuthenticationResp ar = RoundTrip(new AuthenticationResp(eOriginatorType.oPresenceServer, eAuthenticationResult.rInvalidPassword, "wrong"),
				AuthenticationResp.ID, b => new AuthenticationResp(b));
			Assert.Equal(eAuthenticationResult.rInvalidPassword, ar.Result);
			Assert.Equal("wrong", ar.ErrorDescription);

			// ExternalIpReq has no fields of its own, so only the header checks in RoundTrip
			// apply.
			RoundTrip(new ExternalIpReq(eOriginatorType.oGrabber), ExternalIpReq.ID, b => new ExternalIpReq(b));
			Assert.Equal(EP, RoundTrip(new ExternalIpResp(eOriginatorType.oPresenceServer, EP), ExternalIpResp.ID, b => new ExternalIpResp(b)).ExternalIP);
			Assert.Equal("web", RoundTrip(new GrabberStatusReq(eOriginatorType.oPresenceServer, "web"), GrabberStatusReq.ID, b => new GrabberStatusReq(b)).User);

			Guid g = Guid.NewGuid();
			ArrayList statuses = new ArrayList();
			statuses.Add(new GrabberStatus(EP, "host", "Cam 1", "dev1", "56", "mms://x/1", "1/1/2020 8:00:00", "1/1/2020 9:00:00", false, eGrabberState.sError, g, true, "broken"));
			// The second status has a null endpoint, empty strings and Guid.Empty; the null
			// endpoint must come back as null and not break the parse.
			statuses.Add(new GrabberStatus(null, "host", "Cam 2", "dev2", "100", "", "", "", true, eGrabberState.sIdle, Guid.Empty, false, ""));
			GrabberStatusResp sr = RoundTrip(new GrabberStatusResp(eOriginatorType.oGrabber, "ann", statuses, "web"), GrabberStatusResp.ID, b => new GrabberStatusResp(b));
			Assert.Equal("ann", sr.Login);
			Assert.Equal("web", sr.User);
			Assert.Equal(2, sr.Statuses.Count);
			GrabberStatus s1 = (GrabberStatus)sr.Statuses[0], s2 = (GrabberStatus)sr.Statuses[1];
			Assert.Equal(new object[] {EP, "host", "Cam 1", "dev1", "56", "mms://x/1", "1/1/2020 8:00:00", "1/1/2020 9:00:00", false, eGrabberState.sError, g, true, "broken"},
				new object[] {s1.IP, s1.Host, s1.Alias, s1.Grabber, s1.EncoderProfile, s1.PublishingPoint, s1.On, s1.Off, s1.AlwaysOn, s1.State, s1.Guid, s1.Capture, s1.ErrorDescription});
			Assert.Null(s2.IP);
			Assert.Equal("Cam 2", s2.Alias);
			Assert.True(s2.AlwaysOn);

			GrabberActivationReq gq = RoundTrip(new GrabberActivationReq(eOriginatorType.oSystemAdministrator, "ABC", eMode.mOn, true, EP),
				GrabberActivationReq.ID, b => new GrabberActivationReq(b));
			Assert.Equal(new object[] {"ABC", eMode.mOn, true, EP}, new object[] {gq.Grabber, gq.Mode, gq.Capture, gq.OriginatorIP});
			GrabberActivationResp gr = RoundTrip(new GrabberActivationResp(eOriginatorType.oGrabber, "ABC", eGrabberState.sRunning, "ok"),
				GrabberActivationResp.ID, b => new GrabberActivationResp(b));
			Assert.Equal(new object[] {"ABC", eGrabberState.sRunning, "ok"}, new object[] {gr.Grabber, gr.State, gr.ErrorDescription});
			GrabberActivationReport rep = RoundTrip(new GrabberActivationReport(eOriginatorType.oGrabber, "Cam 1", eActivationType.aRemote, eMode.mOff, 56),
				GrabberActivationReport.ID, b => new GrabberActivationReport(b));
			Assert.Equal(new object[] {"Cam 1", eActivationType.aRemote, eMode.mOff, 56}, new object[] {rep.Alias, rep.ActivationType, rep.Mode, rep.Bitrate});

			// A serialized message goes into the tunnel as plain bytes and must come back byte for
			// byte.
			byte[] inner = gr.Serialize();
			TunnelTransporter tt = RoundTrip(new TunnelTransporter(eOriginatorType.oGrabber, EP, inner), TunnelTransporter.ID, b => new TunnelTransporter(b));
			Assert.Equal(EP, tt.Receiver);
			Assert.Equal(inner, tt.Data);
		}

		[Fact]
		public void ForeignShortOrBrokenBytesAreInvalid()
		{
			byte[] ping = new Ping(eOriginatorType.oGrabber, "ann", new Version(1, 0)).Serialize();
			// Bytes of a Ping do not parse as a PingReply, because the ID must match the type
			// being built.
			Assert.False(new PingReply(ping).IsValid);
			Assert.False(new Ping(new byte[] {1}).IsValid);
			// ExtractID gives 0 for input shorter than two bytes and for null.
			Assert.Equal(0, NetMessage.ExtractID(new byte[] {1}));
			Assert.Equal(0, NetMessage.ExtractID(null));
			Assert.False(new Ping((byte[])null).IsValid);

			// Dropping the last five bytes cuts the payload short, which makes it invalid.
			byte[] broken = new byte[ping.Length - 5];
			Array.Copy(ping, broken, broken.Length);
			Assert.False(new Ping(broken).IsValid);
			byte[] noFields = new byte[] {1, 0}; 
			// The header fields alone are not enough. Adding login, major and minor makes the same
			// bytes valid, so Ping needs all three.
			Assert.False(new Ping(Concat(noFields, "<data><type>1</type><ts>5</ts></data>")).IsValid);
			Assert.True(new Ping(Concat(noFields, "<data><type>1</type><ts>5</ts><login>a</login><major>1</major><minor>0</minor></data>")).IsValid);
		}

		/// <summary>
		/// Builds a raw message from the first two bytes of id followed by text in UTF-8; id must
		/// hold at least two bytes.
		/// </summary>
		private static byte[] Concat(byte[] id, string text)
		{
			byte[] t = Encoding.UTF8.GetBytes(text), r = new byte[t.Length + 2];
			Array.Copy(id, r, 2);
			Array.Copy(t, 0, r, 2, t.Length);
			return r;
		}
	}
}
