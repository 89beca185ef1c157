/*
 * Tests what the program does with its grabbers once Ready: starting and stopping from a tab, the
 * limit on what may run, server commands, failed starts, the profile dialog, the scheduler, and
 * the main window's dialogs and popup. Each test registers a new paid login with a random name,
 * saved in its own folder, so its account and files stay apart from other tests'. Ready and
 * ReadyFrame wait until the program can work. Finally blocks destroy the GrabControl instance or
 * dispose the window.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Grabber;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	using Grabber = FenviVo.Grabber.Grabber;

	/// <summary>
	/// The grabber jobs once the program is Ready, with a paid account of its own for each test.
	/// </summary>
	[Collection("program")]
	public class ReadyTests
	{
		private ProgramFixture _f;
		private Program _p;

		public ReadyTests(ProgramFixture f)
		{
			_f = f;
			_p = new Program(f);
		}

		private string PaidLogin()
		{
			// A random login gives each test a new account on the shared server.
			string login = Guid.NewGuid().ToString("N") + "@members.example";
			_f.Server.MarkPaid(login);
			return Program.SavedLogin(_f, login, "pw");
		}

		private GrabControl Ready()
		{
			GrabControl gc = _p.Start(PaidLogin());
			// Both conditions are awaited, since State can reach Ready before the external
			// endpoint is known.
			Program.WaitFor(() => gc.State == GrabControl.eState.sReady && gc.ExternalIP != null);
			return gc;
		}

		private MainFrame ReadyFrame()
		{
			Directory.SetCurrentDirectory(PaidLogin());
			MainFrame frame = new MainFrame();
			frame.Show();
			// The window is ready for use once a panel shows a grabber.
			Program.WaitFor(() => Program.Find<GrabberPanel>(frame, p => p.Grabber != null) != null);
			return frame;
		}

		private static Button Button(Control root, string text)
		{
			// Only visible buttons match, so a hidden button with the same text is passed over.
			return Program.Find<Button>(root, b => b.Text == text && b.Visible);
		}

		[Fact]
		public void StartAndStopOnATab()
		{
			MainFrame frame = ReadyFrame();
			try
			{
				GrabberPanel panel = Program.Find<GrabberPanel>(frame, p => p.Grabber != null);
				ListView log = Program.Find<ListView>(panel, l => true);
				Button(panel, "Start").PerformClick();
				// The tab's log adds a row for each state change, with the state's name in the
				// second column.
				Program.WaitFor(() => panel.Grabber.State == eGrabberState.sRunning && log.Items.Count >= 3);
				Assert.Equal(new string[] {"Idle", "Starting", "Running"},
					new string[] {log.Items[0].SubItems[1].Text, log.Items[1].SubItems[1].Text, log.Items[2].SubItems[1].Text});
				// By now one activation report and at least two status responses have reached the
				// server.
				Program.WaitFor(() => _p.Count(GrabberActivationReport.ID) == 1 && _p.Count(GrabberStatusResp.ID) >= 2);
				// Start stays disabled while the grabber runs.
				Assert.False(Button(panel, "Start").Enabled);

				Button(panel, "Stop").PerformClick();
				Program.WaitFor(() => panel.Grabber.State == eGrabberState.sIdle && _p.Count(GrabberActivationReport.ID) == 2);
				GrabberActivationReport off = null;
				// The last activation report received is the one sent for the stop.
				foreach(byte[] data in _p.Received.ToArray())
					if(NetMessage.ExtractID(data) == GrabberActivationReport.ID)
						off = new GrabberActivationReport(data);
				// A click on the tab counts as local activation, and the bitrate is 56, the rate
				// of the profile in use.
				Assert.Equal(new object[] {eActivationType.aLocal, eMode.mOff, 56}, new object[] {off.ActivationType, off.Mode, off.Bitrate});
			}
			finally
			{
				frame.Dispose();
			}
		}

		[Fact]
		public void ThePolicyRefusesStartsAboveTheYield()
		{
			try
			{
				GrabControl gc = Ready();
				Grabber a = (Grabber)gc.Grabbers[0], b = (Grabber)gc.Grabbers[1];
				// With b at 100 and nothing running, b is refused while a at 56 is allowed. Once a
				// runs, b is refused even at 56, so running grabbers count against the limit.
				b.Profile.EncoderProfile = new KeyValue("100", "Video for LAN (100 Kbps)");
				Assert.False(gc.CanGrabberBeStarted(b));
				Assert.True(gc.CanGrabberBeStarted(a));
				a.Start();
				Program.WaitFor(() => a.State == eGrabberState.sRunning);
				b.Profile.EncoderProfile = new KeyValue("56", "Video for dial-up (56 Kbps)");
				Assert.False(gc.CanGrabberBeStarted(b));
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		/// <summary>
		/// Returns the activation response inside the last tunnelled message received, or null if
		/// there is none; each tunnelled message is parsed as a GrabberActivationResp.
		/// </summary>
		private GrabberActivationResp LastTunnelled()
		{
			GrabberActivationResp last = null;
			foreach(byte[] data in _p.Received.ToArray())
				if(NetMessage.ExtractID(data) == TunnelTransporter.ID)
					last = new GrabberActivationResp(new TunnelTransporter(data).Data);
			return last;
		}

		[Fact]
		public void ServerCommandsReachTheGrabbers()
		{
			try
			{
				GrabControl gc = Ready();
				Grabber a = (Grabber)gc.Grabbers[0], b = (Grabber)gc.Grabbers[1];
				// The list is cleared so the counts below see only the replies to these commands.
				_p.Received.Clear();
				Assert.True(_f.Server.Command("status"));
				Program.WaitFor(() => _p.Count(GrabberStatusResp.ID) == 1);
				foreach(byte[] data in _p.Received.ToArray())
					if(NetMessage.ExtractID(data) == GrabberStatusResp.ID)
						Assert.Equal(2, new GrabberStatusResp(data).Statuses.Count);

				// Grabbers are named by their GUID in upper case, and the capture word turns on
				// SaveCapture.
				Assert.True(_f.Server.Command("on " + a.Guid.ToString().ToUpper() + " capture"));
				// The grabber's reply reaches the server wrapped in a tunnel message.
				Program.WaitFor(() => a.State == eGrabberState.sRunning && LastTunnelled() != null);
				Assert.True(a.Profile.SaveCapture);
				Assert.Equal(a.Guid.ToString().ToUpper(), LastTunnelled().Grabber);

				Assert.True(_f.Server.Command("on " + b.Guid.ToString().ToUpper()));
				// b at 56 cannot run beside a, so the reply reports an error naming the service
				// policy and b stays idle.
				Program.WaitFor(() => LastTunnelled().Grabber == b.Guid.ToString().ToUpper());
				Assert.Equal(eGrabberState.sError, LastTunnelled().State);
				Assert.Contains("service policy", LastTunnelled().ErrorDescription);
				Assert.Equal(eGrabberState.sIdle, b.State);

				Assert.True(_f.Server.Command("off " + a.Guid.ToString().ToUpper()));
				Program.WaitFor(() => a.State == eGrabberState.sIdle);
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void AFailedStartIsReportedAndALaterStartWorks()
		{
			// Moving ip.xml out of the served folder makes the next start fail. Finally puts the
			// file back if the test stops early, since the folder is shared.
			string ip = Path.Combine(_f.Www, "ip.xml");
			try
			{
				GrabControl gc = Ready();
				Grabber a = (Grabber)gc.Grabbers[0];
				File.Move(ip, ip + ".away");
				a.Start();
				Program.WaitFor(() => a.State == eGrabberState.sError);
				// A failed start leaves an error description that is not empty.
				Assert.NotEqual("", a.LastErrorDescription);
				File.Move(ip + ".away", ip);
				// A grabber in error can be started again once the file is back.
				a.Start();
				Program.WaitFor(() => a.State == eGrabberState.sRunning);
			}
			finally
			{
				if(File.Exists(ip + ".away"))
					File.Move(ip + ".away", ip);
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void ProfileDialogSavesOnOkAndCancelChangesNothing()
		{
			try
			{
				GrabControl gc = Ready();
				Grabber a = (Grabber)gc.Grabbers[0];
				GrabberProfileDlg d = new GrabberProfileDlg(gc, a);
				int captions = 0;
				// Caption changes are counted so the test can check that OK renames the dialog
				// exactly once.
				d.TextChanged += delegate { captions++; };
				d.Show();
				Program.Find<TextBox>(d, t => t.Text == "Cam A").Text = "Front door";
				// Index 1 is the 100 Kbps profile, because profiles are sorted by rate.
				Program.Find<ComboBox>(d, c => true).SelectedIndex = 1;
				Program.Find<CheckBox>(d, c => c.Text == "Always on").Checked = true;
				Button(d, "OK").PerformClick();
				Assert.Equal(new object[] {"Front door", "100", true}, new object[] {a.Profile.Alias, a.Profile.EncoderProfile.Key, a.Profile.AlwaysOn});
				Assert.Equal("Front door", d.Text);
				Assert.Equal(1, captions);
				// OK also writes the profile to grabprofdb.xml in the current folder.
				Assert.Contains("<alias>Front door</alias>", File.ReadAllText("grabprofdb.xml"));

				GrabberProfileDlg cancelled = new GrabberProfileDlg(gc, a);
				cancelled.Show();
				Program.Find<TextBox>(cancelled, t => t.Text == "Front door").Text = "Back door";
				Button(cancelled, "Cancel").PerformClick();
				// Cancel leaves the profile as the OK above left it.
				Assert.Equal("Front door", a.Profile.Alias);
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void SchedulerStartsScheduledGrabbersAndStopsThem()
		{
			try
			{
				GrabControl gc = Ready();
				Grabber a = (Grabber)gc.Grabbers[0], b = (Grabber)gc.Grabbers[1];
				a.Profile.AlwaysOn = true;
				b.Profile.AlwaysOn = false;
				// On and Off set to the same moment give b no time to run, so the scheduler leaves
				// it idle while a, always on, starts.
				b.Profile.On = b.Profile.Off = DateTime.Now;
				_p.Events.Clear();
				gc.StartScheduledTasks();
				Assert.True(gc.IsSchedulerActive);
				// The scheduler state event carries 0 here when started, and 1 after the stop
				// below.
				Assert.Equal("0", _p.Event(UICallbackEventArgs.eType.tSchedulerStateChanged, null).Data.ToString());
				Program.WaitFor(() => a.State == eGrabberState.sRunning);
				Assert.Equal(eGrabberState.sIdle, b.State);

				_p.Events.Clear();
				gc.StopScheduledTasks();
				Program.WaitFor(() => a.State == eGrabberState.sIdle);
				Assert.Equal("1", _p.Event(UICallbackEventArgs.eType.tSchedulerStateChanged, null).Data.ToString());
			}
			finally
			{
				GrabControl.DestroyInstance();
			}
		}

		[Fact]
		public void WindowJobsPreferencesAboutAndArchive()
		{
			MainFrame frame = ReadyFrame();
			try
			{
				StatusBar bar = Program.Find<StatusBar>(frame, b => true);
				// The scheduler is off until it is started.
				Assert.Equal("Scheduler Off", bar.Panels[2].ToolTipText);

				SettingsDlg settings = new SettingsDlg(frame);
				settings.Show();
				Program.Find<TextBox>(settings, t => true).Text = "HH:mm";
				Button(settings, "OK").PerformClick();
				Assert.Contains("<time_format>HH:mm</time_format>", File.ReadAllText("grabber_ui.xml"));
				Assert.Equal(DateTime.Now.ToString("HH:mm"), new GrabberStateItem(eGrabberState.sIdle, "", frame.Settings).Text);

				AboutDlg about = new AboutDlg(frame);
				// The about box shows the control's version.
				Assert.NotNull(Program.Find<Label>(about, l => l.Text == "Version " + frame.Control.Version));

				// the capture folder can't be opened here: an error popup says why
				PopupNotifier notifier = null;
				// The popup form already exists among the open forms; it is found before the click
				// so its Notification can be watched.
				foreach(Form f in Application.OpenForms)
					if(f is PopupNotifier)
						notifier = (PopupNotifier)f;
				Button(frame, "Archive").PerformClick();
				Program.WaitFor(() => notifier.Notification != null && notifier.Notification.Type == Notification.eType.tError);

				// the fade thread has the window's thread move the popup on screen, which the
				// cross-thread check lets through; a notice without text shows too
				Control.CheckForIllegalCrossThreadCalls = true;
				notifier.Popup(new Notification(null, Notification.eType.tInfo));
				// Half a second lets the fade thread start its moves while the cross-thread check
				// is on.
				System.Threading.Thread.Sleep(500);
				Control.CheckForIllegalCrossThreadCalls = false;
				// Pumps messages for up to 50 rounds of 20 ms so the posted moves run, until the
				// popup's bottom edge is above the screen's.
				for(int i = 0; i < 50 && notifier.Bottom >= Screen.PrimaryScreen.Bounds.Bottom; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				Assert.True(notifier.Bottom < Screen.PrimaryScreen.Bounds.Bottom);
			}
			finally
			{
				// This static setting is reset again in case an assert failed while it was on,
				// since it would affect later tests.
				Control.CheckForIllegalCrossThreadCalls = false;
				frame.Dispose();
			}
		}
	}
}
