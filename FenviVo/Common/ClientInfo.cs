/*
 * Holds one client's endpoint, originator type, user name, authentication flag, last-seen time and
 * an arbitrary tag, and raises Modified whenever a settable property is assigned. Constructors set
 * the fields directly, so they raise no event, and Type can only be fixed at construction. Hash
 * packs the endpoint into one 64-bit key through IP2Hash.
 */
using System;
using System.Net;

namespace FenviVo.Common
{
	public class ClientInfo
	{
		#region Constructors
		public ClientInfo(IPEndPoint ip, eOriginatorType type)
		{
			_ip			= ip;
			_type		= type;
		}

		public ClientInfo(IPEndPoint ip, eOriginatorType type, string user)
		{
			_ip			= ip;
			_type		= type;
			_user		= user;
		}

		public ClientInfo(IPEndPoint ip, eOriginatorType type, DateTime lastSeen)
		{
			_ip			= ip;
			_type		= type;
			_lastSeen	= lastSeen;
		}

		public ClientInfo(IPEndPoint ip, eOriginatorType type, DateTime lastSeen, string user)
		{
			_ip			= ip;
			_type		= type;
			_lastSeen	= lastSeen;
			_user		= user;
		}

		/// <summary>
		/// Copies into a fresh IPEndPoint, so later changes to the source's endpoint object don't
		/// reach this copy, while Tag is copied as the same reference.
		/// </summary>
		public ClientInfo(ClientInfo client)
		{
			if(!Equals(client))
			{
				_ip = new IPEndPoint(client.IP.Address, client.IP.Port);
				_type		= client.Type;
				_lastSeen	= client.LastSeen;
				_user		= client.User;
				_authenticated = client.Authenticated;
				_tag			= client.Tag;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Raised after every property assignment, even when the new value equals the old one.
		/// </summary>
		public event EventHandler Modified;
		private void NotifyModifiedEventListeners()
		{
			if(Modified != null)
				Modified(this, new EventArgs());
		}
		#endregion

		#region Internal fields
		protected eOriginatorType _type		= eOriginatorType.oUndefined;
		protected IPEndPoint _ip			= null;
		protected DateTime _lastSeen		= DateTime.Now;
		protected string _user				= "";
		protected bool _authenticated		= false;
		protected object _tag				= null;
		#endregion

		#region Properties
		public eOriginatorType Type
		{
			get{return _type;}
		}

		public IPEndPoint IP
		{
			get{return _ip;}
			set
			{
				_ip = value;
				NotifyModifiedEventListeners();
			}
		}

		public string User
		{
			get{return _user;}
			set
			{
				_user = value;
				NotifyModifiedEventListeners();
			}
		}

		public DateTime LastSeen
		{
			get{return _lastSeen;}
			set
			{
				_lastSeen = value;
				NotifyModifiedEventListeners();
			}
		}

		public bool Authenticated
		{
			get{return _authenticated;}
			set
			{
				_authenticated = value;
				NotifyModifiedEventListeners();
			}
		}

		public object Tag
		{
			get{return _tag;}
			set
			{
				_tag = value;
				NotifyModifiedEventListeners();
			}
		}
		#endregion

		#region Methods
		public ulong Hash
		{
			get
			{
				return IP2Hash(IP);
			}
		}

		public override string ToString()
		{
			return string.Format("ClientInfo:type={0};ip={1};last_seen={2};user={3};authenticated={4};tag={5}",
				_type, _ip, _lastSeen, _user, _authenticated, _tag);
		}

		public static ulong IP2Hash(IPEndPoint ep)
		{
			ulong ip = System.BitConverter.ToUInt32(ep.Address.GetAddressBytes(), 0);
			ip <<= 32;
			ip +=  (ulong)ep.Port;
			return ip;
		}
		#endregion
	}
}
