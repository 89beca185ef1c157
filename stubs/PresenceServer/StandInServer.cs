// STAND-IN for the service's web server and presence server, which can't be had here. It runs on
// this machine only:
// - web: serves the XML files of a folder (stubs/www) over HTTP on 127.0.0.1; the program reaches
//   it for its fixed http://www.streamhost.example/sys/... and http://www.camservice.example/sys/...
//   addresses through http_proxy, and the file is picked by the name at the end of the address;
// - presence: answers the grabber's messages over UDP, with the project's own message classes and
//   UdpCommHandler, on the presence port of presence_server.xml (PresenceServerSettings), whose
//   minimum grabber version it also applies.
// Accounts live in memory. The account status is the service's paid check: every registered
// account is answered as unpaid (sExpired); only a test's own call to MarkPaid marks one paid.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Net;

namespace FenviVo.Stubs
{
	public class StandInServer
	{
		private class Account
		{
			public UserInfo User;
			public bool Authenticated;
		}

		private string _wwwDir;
		private int _httpPort;
		private PresenceServerSettings _settings;
		private TcpListener _http = null;
		private UdpCommHandler _udp = null;
		private Hashtable _accounts = Hashtable.Synchronized(new Hashtable());
		private ArrayList _paid = ArrayList.Synchronized(new ArrayList());
		private IPEndPoint _grabber = null;

		/// <summary>
		/// Every message the server receives, for the tests to wait on.
		/// </summary>
		public event NetEventHandler Received;

		public StandInServer(string wwwDir, int httpPort, PresenceServerSettings settings)
		{
			_wwwDir = wwwDir;
			_httpPort = httpPort;
			_settings = settings;
		}

		public bool Start()
		{
			_http = new TcpListener(IPAddress.Loopback, _httpPort);
			_http.Start();
			new Thread(new ThreadStart(ServeHttp)) { IsBackground = true }.Start();
			_udp = new UdpCommHandler(_settings.PresencePort);
			_udp.NetEventHandler += new NetEventHandler(OnNetEvent);
			return _udp.Init();
		}

		public void Stop()
		{
			_udp.UnInit();
			_http.Stop();
		}

		/// <summary>
		/// For tests only: the account of this login counts as paid.
		/// </summary>
		public void MarkPaid(string login)
		{
			_paid.Add(login);
		}

		public IPEndPoint Grabber
		{
			get{return _grabber;}
		}

		#region Web
		private void ServeHttp()
		{
			try
			{
				while(true)
				{
					using(TcpClient client = _http.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						string[] request = (reader.ReadLine() ?? "").Split(' ');
						while(!string.IsNullOrEmpty(reader.ReadLine())) {}
						string file = request.Length > 1 ? Path.Combine(_wwwDir, Path.GetFileName(new Uri(new Uri("http://localhost/"), request[1]).AbsolutePath)) : "";
						byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
						string head = string.Format("HTTP/1.0 {0}\r\nContent-Type: text/xml\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
							body.Length > 0 ? "200 OK" : "404 Not Found", body.Length);
						Console.WriteLine("web: {0} {1}", request.Length > 1 ? request[1] : "?", body.Length > 0 ? 200 : 404);
						byte[] headBytes = Encoding.ASCII.GetBytes(head);
						stream.Write(headBytes, 0, headBytes.Length);
						stream.Write(body, 0, body.Length);
					}
				}
			}
			catch(Exception) {}
		}
		#endregion

		#region Presence
		private void Send(NetMessage msg, IPEndPoint to)
		{
			_udp.SendTo(msg.Serialize(), to);
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			IPEndPoint from = e.RemoteEndPoint;
			switch(NetMessage.ExtractID(e.Data))
			{
				case Ping.ID:
				{
					Ping ping = new Ping(e.Data);
					_grabber = from;
					Account a = (Account)_accounts[ping.Login];
					// a grabber older than the minimum version is disabled, whatever its account
					bool tooOld = ping.Version.CompareTo(_settings.MinGrabberVersion) < 0;
					eUserAccountStatus status = tooOld ? eUserAccountStatus.sDisabled
						: (a == null) ? eUserAccountStatus.sNotRegistered
						: _paid.Contains(ping.Login) ? eUserAccountStatus.sValid : eUserAccountStatus.sExpired;
					Send(new PingReply(eOriginatorType.oPresenceServer, ping.Timestamp, status,
						(a == null) ? UserInfo.eServiceType.sBasic : a.User.ServiceType,
						tooOld ? eVersionUpdateStatus.vNewerRequired : eVersionUpdateStatus.vLatestInstalled,
						a != null && a.Authenticated), from);
					break;
				}
				case RegistrationReq.ID:
				{
					UserInfo user = new RegistrationReq(e.Data).User;
					Console.WriteLine("registration: {0}", user.Login);
					if(_accounts.ContainsKey(user.Login))
					{
						Send(new RegistrationResp(eOriginatorType.oPresenceServer, eUserAccountStatus.sNotRegistered,
							"The login " + user.Login + " is already taken"), from);
						break;
					}
					Account a = new Account();
					a.User = user;
					_accounts[user.Login] = a;
					if(_paid.Contains(user.Login))
						Send(new RegistrationResp(eOriginatorType.oPresenceServer, eUserAccountStatus.sValid, ""), from);
					else
						Send(new RegistrationResp(eOriginatorType.oPresenceServer, eUserAccountStatus.sExpired,
							"The account is registered but the service is not paid"), from);
					break;
				}
				case AuthenticationReq.ID:
				{
					UserInfo user = new AuthenticationReq(e.Data).User;
					Account a = (Account)_accounts[user.Login];
					eAuthenticationResult result = (a == null) ? eAuthenticationResult.rInvalidLogin
						: a.User.Password.Equals(user.Password) ? eAuthenticationResult.rOk : eAuthenticationResult.rInvalidPassword;
					Console.WriteLine("authentication: {0} {1}", user.Login, result);
					if(a != null)
						a.Authenticated = (result == eAuthenticationResult.rOk);
					Send(new AuthenticationResp(eOriginatorType.oPresenceServer, result,
						result == eAuthenticationResult.rOk ? "" : (a == null ? "Unknown login" : "Wrong password")), from);
					break;
				}
				case ExternalIpReq.ID:
					Send(new ExternalIpResp(eOriginatorType.oPresenceServer, from), from);
					break;
				case GrabberStatusResp.ID:
					foreach(GrabberStatus s in new GrabberStatusResp(e.Data).Statuses)
						Console.WriteLine("status: {0} \"{1}\" {2} {3} {4} {5}", s.Guid.ToString().ToUpper(), s.Alias, s.Grabber,
							SystemDefinitions.GrabberStateToString(s.State), s.EncoderProfile, s.ErrorDescription);
					break;
				case GrabberActivationReport.ID:
				{
					GrabberActivationReport r = new GrabberActivationReport(e.Data);
					Console.WriteLine("activation: \"{0}\" {1} {2} {3} Kbps", r.Alias,
						SystemDefinitions.GrabberActivationTypeToString(r.ActivationType), r.Mode, r.Bitrate);
					break;
				}
				case TunnelTransporter.ID:
				{
					GrabberActivationResp r = new GrabberActivationResp(new TunnelTransporter(e.Data).Data);
					Console.WriteLine("tunnel: {0} {1} {2}", r.Grabber, SystemDefinitions.GrabberStateToString(r.State), r.ErrorDescription);
					break;
				}
			}
			if(Received != null)
				Received(this, e);
		}

		/// <summary>
		/// A typed command for the grabber that pinged last: "status", "on GUID [capture]" or
		/// "off GUID". False when there is no grabber yet or the command is unknown.
		/// </summary>
		public bool Command(string line)
		{
			string[] words = line.Trim().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			if(_grabber == null || words.Length == 0)
				return false;
			IPEndPoint self = new IPEndPoint(IPAddress.Loopback, _settings.PresencePort);
			if(words[0] == "status")
				Send(new GrabberStatusReq(eOriginatorType.oPresenceServer, "console"), _grabber);
			else if((words[0] == "on" || words[0] == "off") && words.Length > 1)
				Send(new GrabberActivationReq(eOriginatorType.oPresenceServer, words[1], words[0] == "on" ? eMode.mOn : eMode.mOff,
					words.Length > 2 && words[2] == "capture", self), _grabber);
			else
				return false;
			return true;
		}
		#endregion

		public static void Main(string[] args)
		{
			PresenceServerSettings settings = new PresenceServerSettings(args.Length > 1 ? args[1] : null);
			settings.Load();
			StandInServer server = new StandInServer(args.Length > 0 ? args[0] : "www", 18080, settings);
			if(!server.Start())
				return;
			Console.WriteLine("stand-in servers: web on 127.0.0.1:18080, presence on UDP {0} (minimum grabber version {1})",
				settings.PresencePort, settings.MinGrabberVersion);
			Console.WriteLine("commands: status | on GUID [capture] | off GUID | quit");
			string line;
			while((line = Console.ReadLine()) != "quit")
			{
				// with no input left, it serves until it is ended
				if(line == null)
					Thread.Sleep(Timeout.Infinite);
				if(line.Trim().Length > 0 && !server.Command(line))
					Console.WriteLine("no grabber yet, or unknown command");
			}
			server.Stop();
		}
	}
}
