/*
 * Drives GrabControl and MainFrame through registration, authentication and version checks against
 * the StandInServer, each test in a new folder. User actions are fed in through OnUIEvent, and the
 * tests wait on State or on recorded UI callbacks. GrabControl is a single shared instance, so
 * each test destroys it or disposes the window in finally. Logins are marked paid on the server
 * first where a test needs to reach Ready.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	[Collection("program")]
	public class ProgramTests
	{
		private ProgramFixture _f;
		private Program _p;

		public ProgramTests(ProgramFixture f)
		{
			_f = f;
			// xUnit builds a new instance for each test, so each test gets its own Program and its
			// own event lists.
			_p = new Program(f);
		}

		[Fact]
		public void UnpaidRegistrationLeadsToRechargeAndTakenLoginIsRefused()
		{
			try
			{
				GrabControl gc = _p.Start(Program.NewDir(false));
				// A new folder has no grabber.xml, so no login is saved and the program goes to
				// registration.
				Program.WaitFor(() => gc.State == GrabControl.eState.sRegistration);
				gc.Settings.User.Login = "unpaid@members.example";
				gc.Settings.User.Password = "pw";
				gc.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.tRegister));
				// Registering a login that is not paid brings an error popup and a new request for
				// user info, and the program then moves to recharge.
				Program.WaitFor(() => _p.Event(UICallbackEventArgs.eType.tShowPopupNotifier, "not paid") != null);
				Assert.Equal(Notification.eType.tError, ((Notification)_p.Event(UICallbackEventArgs.eType.tShowPopupNotifier, "not paid").Data).Type);
				Assert.NotNull(_p.Event(UICallbackEventArgs.eType.tCollectUserInfo, null));
				Program.WaitFor(() => gc.State == GrabControl.eState.sRecharge);

				// an unknown login goes back to registration, where the taken one is refused
				gc.Settings.User.Login = "nobody@members.example";
				// No UI event is sent here; changing the login alone brings the program back to
				// registration.
				Program.WaitFor(() => gc.State == GrabControl.eState.sRegistration);
				gc.Settings.User.Login = "unpaid@members.example";
				// The login registered earlier in this test is now taken, so registering it again
				// is refused.
				gc.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.tRegister));
				Program.WaitFor(() => _p.Event(UICallbackEventArgs.eType.tShowPopupNotifier, "already taken") != null);
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void PaidRegistrationAuthenticatesAndReachesReady()
		{
			_f.Server.MarkPaid("paid@members.example");
			try
			{
				GrabControl gc = _p.Start(Program.NewDir(false));
				ConnectivityEventArgs connectivity = null;
				gc.ConnectivityChanged += delegate(object s, ConnectivityEventArgs e) { connectivity = e; };
				Program.WaitFor(() => gc.State == GrabControl.eState.sRegistration);
				// By the time registration shows, ConnectivityChanged has reported a high level.
				Assert.Equal(ConnectivityEventArgs.eLevel.lHigh, connectivity.Level);
				gc.Settings.User.Login = "paid@members.example";
				gc.Settings.User.Password = "pw";
				gc.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.tRegister));
				Program.WaitFor(() => gc.State == GrabControl.eState.sReady);
				Assert.True(gc.Settings.IsAuthenticated);
				// There are two grabbers, one for each device in WMENC_DEVICES.
				Assert.Equal(2, gc.Grabbers.Count);
				Program.WaitFor(() => gc.ExternalIP != null);
				// The endpoint is awaited separately because it may arrive after Ready; its port
				// is the 5555 the server reports.
				Assert.Equal(5555, gc.ExternalIP.Port);
				Assert.Contains("paid@members.example", File.ReadAllText("grabber.xml"));
				// the password is saved encrypted, and read back
				Assert.DoesNotContain(">pw<", File.ReadAllText("grabber.xml"));
				// A new Settings reads the file back and must recover the plain password.
				Settings saved = new Settings(null);
				Assert.True(saved.Load());
				Assert.Equal("pw", saved.User.Password);
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void WrongPasswordAsksForCredentialsAndRetries()
		{
			_f.Server.MarkPaid("wrong@members.example");
			try
			{
				// SavedLogin registers with pw but saves bad, so the first authentication fails.
				GrabControl gc = _p.Start(Program.SavedLogin(_f, "wrong@members.example", "bad"));
				Program.WaitFor(() => _p.Event(UICallbackEventArgs.eType.tCollectCredentials, null) != null);
				Assert.NotNull(_p.Event(UICallbackEventArgs.eType.tShowPopupNotifier, "Wrong password"));
				// The program stays in authentication for new credentials and does not go back to
				// registration.
				Assert.Equal(GrabControl.eState.sAuthentication, gc.State);
				gc.Settings.User.Password = "pw";
				gc.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.tAuthenticate));
				Program.WaitFor(() => gc.State == GrabControl.eState.sReady);
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void NewerVersionRequiredDisablesAndSilentServerReconnects()
		{
			_f.Server.MarkPaid("old@members.example");
			try
			{
				GrabControl gc = _p.Start(Program.SavedLogin(_f, "old@members.example", "pw"));
				Program.WaitFor(() => gc.State == GrabControl.eState.sReady);
				// The server's minimum version is now above the program's major version.
				_f.Settings.MinGrabberVersion = new Version(gc.Version.Major + 1, 0);
				Program.WaitFor(() => gc.State == GrabControl.eState.sDisabled);
				Assert.NotNull(_p.Event(UICallbackEventArgs.eType.tShowPopupNotifier, "Newer version must be installed"));
				// The minimum is reset at once so later steps are not disabled too; finally resets
				// it again if an assert fails first.
				_f.Settings.MinGrabberVersion = new Version(1, 0);

				// no ping reply for server_absence_timeout: back to connecting, then the list is read anew
				_p.Events.Clear();
				// Nothing answers on port 15999, so ping replies stop.
				gc.NetHandler.PresenceServerIP = new System.Net.IPEndPoint[] {new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 15999)};
				Program.WaitFor(() => _p.Event(UICallbackEventArgs.eType.tSetStatusMessage, "Connecting...") != null);
				Program.WaitFor(() => gc.State == GrabControl.eState.sReady);
			}
			finally
			{
				_f.Settings.MinGrabberVersion = new Version(1, 0);
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void WindowOpensWithTheRegistrationFormAndItsCountries()
		{
			Directory.SetCurrentDirectory(Program.NewDir(true));
			MainFrame frame = new MainFrame();
			try
			{
				frame.Show();
				// The NetHandler is kept so the test can later check that GrabControl was not
				// initialised a second time.
				NetHandler initialised = GrabControl.GetInstance().NetHandler;
				Assert.Equal(new string[] {"&File", "&Help"}, new string[] {frame.Menu.MenuItems[0].Text, frame.Menu.MenuItems[1].Text});
				Assert.NotNull(Program.Find<PictureBox>(frame, b => b.Image != null));
				StatusBar bar = Program.Find<StatusBar>(frame, b => true);
				Assert.Equal(4, bar.Panels.Count);
				Assert.Equal("Preferences", bar.Panels[1].ToolTipText);

				Program.WaitFor(() => Program.Find<RegistrationPanel>(frame, p => true) != null);
				// Showing the registration screen re-creates the handle; GrabControl is still initialised once.
				Assert.Same(initialised, GrabControl.GetInstance().NetHandler);
				ComboBox countries = Program.Find<ComboBox>(frame, c => c.Items.Contains("Peru"));
				Assert.Equal(new object[] {"Argentina", "Chile", "Peru", "Uruguay"}, new System.Collections.ArrayList(countries.Items).ToArray());
				// The fourth panel's tooltip is not set at once, so the test waits for a value
				// ending in ms.
				Program.WaitFor(() => bar.Panels[3].ToolTipText.EndsWith(" ms"));
				Assert.Equal("FenviVo - registration", frame.Text);
			}
			finally
			{
				frame.Dispose();
			}
		}

		[Fact]
		public void WindowWithoutDevicesSaysSo()
		{
			_f.Server.MarkPaid("nodev@members.example");
			// An empty device list gives no grabbers. The fixture's value is restored in finally
			// because later tests share it.
			Environment.SetEnvironmentVariable("WMENC_DEVICES", "");
			Directory.SetCurrentDirectory(Program.SavedLogin(_f, "nodev@members.example", "pw"));
			MainFrame frame = new MainFrame();
			try
			{
				frame.Show();
				Program.WaitFor(() => Program.Find<Label>(frame, l => l.Text == "No device found :-(") != null);
				// Once logged in, the title shows the login instead of registration.
				Assert.Equal("FenviVo - nodev@members.example", frame.Text);
			}
			finally
			{
				Environment.SetEnvironmentVariable("WMENC_DEVICES", "Cam A;Cam B");
				frame.Dispose();
			}
		}
	}
}
