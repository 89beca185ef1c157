/*
 * Provides the shared xUnit fixture and helpers for tests that run the whole program.
 * ProgramFixture sets the environment variables the program reads, copies the built www folder to
 * a temp folder and starts a StandInServer on port 18080 over it, once for all tests in the
 * "program" collection. Parallel runs are turned off for the assembly because these tests share
 * that server, the environment variables and the process's current directory. Program gives each
 * test a new folder, starts GrabControl there and records its UI callbacks and every message the
 * server receives.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Net;
using FenviVo.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenviVo.Tests
{
	/// <summary>
	/// The stand-in web and presence servers in the test's process, serving a copy of stubs/www;
	/// the program's settings come through http_proxy as in stubs/run.sh.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		public string Www;
		public PresenceServerSettings Settings;
		public StandInServer Server;

		public ProgramFixture()
		{
			// This port must match the one the StandInServer is given below.
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:18080");
			Environment.SetEnvironmentVariable("WMENC_DEVICES", "Cam A;Cam B");
			Environment.SetEnvironmentVariable("WMENC_PROFILES", "Video for dial-up (56 Kbps);Video for LAN (100 Kbps)");
			Www = Program.NewDir(false);
			foreach(string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www")))
				File.Copy(f, Path.Combine(Www, Path.GetFileName(f)));
			// The settings file is read from the copied folder, not from the build output.
			Settings = new PresenceServerSettings(Path.Combine(Www, "presence_server.xml"));
			Server = new StandInServer(Www, 18080, Settings);
			Assert.True(Server.Start());
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	[CollectionDefinition("program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}

	/// <summary>
	/// Runs the program's control, or its window, in a folder of its own, and records what it
	/// asks the window to show.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Both lists are filled from event handlers that may run on other threads while a test
		/// reads them.
		/// </summary>
		public ArrayList Events = ArrayList.Synchronized(new ArrayList());
		public ArrayList Received = ArrayList.Synchronized(new ArrayList());
		public GrabControl Control;

		/// <summary>
		/// Makes a uniquely named temp folder with a res subfolder, and copies the built res files
		/// into it only when withArt is set.
		/// </summary>
		public static string NewDir(bool withArt)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "res"));
			if(withArt)
				foreach(string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "res")))
					File.Copy(f, Path.Combine(dir, "res", Path.GetFileName(f)));
			return dir;
		}

		/// <summary>
		/// A folder whose grabber.xml holds this login, registered with the stand-in server.
		/// </summary>
		public static string SavedLogin(ProgramFixture f, string login, string savedPassword)
		{
			// Port 0 lets the system choose a free local port.
			UdpCommHandler client = new UdpCommHandler(0);
			ManualResetEvent answered = new ManualResetEvent(false);
			client.NetEventHandler += delegate { answered.Set(); };
			client.Init();
			// The account is always registered with the password pw, whatever savedPassword is, so
			// a test can save a different password to make authentication fail.
			client.SendTo(new RegistrationReq(eOriginatorType.oGrabber, new UserInfo(login, "pw", Guid.NewGuid())).Serialize(),
				new IPEndPoint(IPAddress.Loopback, f.Settings.PresencePort));
			// Any reply counts; its content is not checked.
			Assert.True(answered.WaitOne(5000));
			client.UnInit();
			string dir = NewDir(true);
			File.WriteAllText(Path.Combine(dir, "grabber.xml"),
				"<grab><user_inf><login>" + login + "</login><psw>" + savedPassword + "</psw></user_inf></grab>");
			return dir;
		}

		public Program(ProgramFixture f)
		{
			// From here on, this instance records every message the shared server receives,
			// whatever client sent it.
			f.Server.Received += delegate(object s, NetEventArgs e) { Received.Add(e.Data); };
		}

		public GrabControl Start(string dir)
		{
			// GrabControl works with files in the current directory, such as grabber.xml, so the
			// folder must be set before the instance is taken.
			Directory.SetCurrentDirectory(dir);
			Control = GrabControl.GetInstance();
			// The handler is added before Init, so callbacks raised during start-up are recorded
			// too.
			Control.UIReflectionRequired += delegate(object s, UICallbackEventArgs e) { Events.Add(e); };
			Control.Init();
			return Control;
		}

		public static void WaitFor(Func<bool> condition)
		{
			// Polls for up to 20 seconds and pumps the message queue so that window events and
			// work posted to this thread go on while the test waits. The final assert fails the
			// test on timeout.
			DateTime end = DateTime.Now.AddSeconds(20);
			while(!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(condition());
		}

		public UICallbackEventArgs Event(UICallbackEventArgs.eType type, string text)
		{
			foreach(UICallbackEventArgs e in Events.ToArray())
			{
				// A Notification is matched by its own Data, so text searches see the message and
				// not the wrapper.
				object data = (e.Data is Notification) ? ((Notification)e.Data).Data : e.Data;
				// A null text matches any event of the type; the first match in the order raised
				// is returned.
				if(e.Type == type && (text == null || (data != null && data.ToString().Contains(text))))
					return e;
			}
			return null;
		}

		public int Count(UInt16 id)
		{
			int n = 0;
			foreach(byte[] data in Received.ToArray())
				if(NetMessage.ExtractID(data) == id)
					n++;
			return n;
		}

		/// <summary>
		/// Searches the control tree depth first; the root itself is never tested.
		/// </summary>
		public static T Find<T>(Control root, Func<T, bool> match) where T : Control
		{
			foreach(Control c in root.Controls)
			{
				if(c is T && match((T)c))
					return (T)c;
				T found = Find<T>(c, match);
				if(found != null)
					return found;
			}
			return null;
		}
	}
}
