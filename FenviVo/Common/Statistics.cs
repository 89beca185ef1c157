/*
 * Plain data for a user's usage history. It holds a login name and a list of sessions; each
 * session has an id, login and logout times and a list of grabber activations. Each activation
 * records its type, grabber, mode, bitrate and timestamp. The objects only store what they are
 * given and expose it through getters, except the lists, which callers fill directly.
 */
namespace FenviVo.Common
{
	using System;
	using System.Collections;

	public class Statistics
	{
		private string _userLogin = "";
		
		private System.Collections.ArrayList _sessions = null;

		public Statistics(string userLogin, System.Collections.ArrayList sessions)
		{
			_userLogin = userLogin;
			// The caller's list is kept by reference, so later changes to it show through
			// Sessions.
			_sessions = sessions;
		}
		
		public System.Collections.ArrayList Sessions
		{
			get { return _sessions; }
		}

		public string UserLogin
		{
			get { return _userLogin; }
		}

		public class Session
		{
			private ulong _id = 0;
			private System.DateTime _login = System.DateTime.Now;
			private System.DateTime _logout = System.DateTime.Now;
			/// <summary>
			/// Starts empty for each session; callers add entries through the Activations getter.
			/// </summary>
			private System.Collections.ArrayList _activations = new System.Collections.ArrayList();

			public Session(ulong id, System.DateTime login, System.DateTime logout)
			{
				_id = id;
				_login = login;
				_logout = logout;
			}
			
			public System.Collections.ArrayList Activations
			{
				get { return _activations; }
			}
			
			public System.DateTime Login
			{
				get { return _login; }
			}

			public ulong ID
			{
				get { return _id; }
			}

			public System.DateTime Logout
			{
				get { return _logout; }
			}

			public class Activation
			{
				private eActivationType _type = eActivationType.aLocal;
				private eMode _mode = eMode.mOn;
				private string _grabber = "";
				private int _bitrate = 0;
				private System.DateTime _datetime = System.DateTime.Now;

				/// <summary>
				/// This overload stamps the activation with the time it is constructed.
				/// </summary>
				public Activation(eActivationType type, string grabber, eMode mode, int bitrate)
				{
					_type = type;
					_grabber = grabber;
					_mode = mode;
					_bitrate = bitrate;
				}

				public Activation(eActivationType type, string grabber, eMode mode, int bitrate, System.DateTime datetime)
				{
					_type = type;
					_grabber = grabber;
					_mode = mode;
					_bitrate = bitrate;
					_datetime = datetime;
				}

				public string Grabber
				{
					get { return _grabber; }
				}

				public eActivationType Type
				{
					get { return _type; }
				}
			
				public eMode Mode
				{
					get { return _mode; }
				}
			
				public int Bitrate
				{
					get { return _bitrate; }
				}

				public System.DateTime DateTime
				{
					get { return _datetime; }
				}
			}
		}
	}
}
