/*
 * The connected state for normal operation. On entry it shows Ready and asks the server for the
 * external address. On each valid presence-server ping reply it updates ping data, shows the
 * service type, and moves to authentication, recharge, disabled or registration according to the
 * reply. Like the other states it is a single shared instance from GetInstance.
 */
using System;

using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	internal class ReadyState : ConnectedState
	{
		/// <summary>
		/// Set ten days back, and reset on each Init, so the first about-to-expire reply after
		/// entering shows a popup at once.
		/// </summary>
		protected DateTime _lastExpirationNotification = DateTime.Now.Subtract(TimeSpan.FromDays(10));

		public static ReadyState GetInstance()
		{
			if(_this == null)
			{
				_this = new ReadyState(GrabControl.eState.sReady);
			}
			return _this;
		}
		
		protected ReadyState(GrabControl.eState state) : base(state) { }
		public override void Init(GrabControl app)
		{
			Logger.WriteLog("Entering " + this, Logger.LL_INFO);
			_lastExpirationNotification = DateTime.Now.Subtract(TimeSpan.FromDays(10));
			_app = app;
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tControlStateChanged, (byte)_state));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Ready"));
			_app.NetHandler.SendMessageToPresenceServer(new ExternalIpReq(eOriginatorType.oGrabber));
		}
		
		public override void UnInit()
		{
			Logger.WriteLog("Leaving " + this, Logger.LL_INFO);
		}
		
		public override void HandleNetEvent(object sender, NetEventArgs e)
		{
			// The base class handler runs first, then the ping reply is examined here.
			base.HandleNetEvent(sender, e);
			switch(NetMessage.ExtractID(e.Data))
			{
				case PingReply.ID:
				{
					PingReply msg = new PingReply(e.Data);
					
					if(msg.IsValid && eOriginatorType.oPresenceServer == msg.OriginatorType)
					{
						_app.HandlePingReply(msg);
						if(!msg.Authenticated)
						{
							// The status switch below still runs on the same reply, so a later
							// case can replace the state just set.
							_app.SetState(AuthenticationState.GetInstance());
						}
						switch(msg.UserAccountStatus)
						{
							case eUserAccountStatus.sValid:
								// ServiceTypes is indexed by the reply's service type cast to int.
								_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, UserInfo.ServiceTypes[(int)msg.ServiceType]));
								break;
							case eUserAccountStatus.sAboutToExpire:
								_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Service is about to expire"));
								// The popup appears at most once every 12 hours: after one at
								// 08:00, a reply at 19:00 only updates the status text, while one
								// at 20:00 pops again.
								if(DateTime.Now.Subtract(_lastExpirationNotification).CompareTo(TimeSpan.FromHours(12)) >= 0)
								{
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification("Service is about to expire", -1, Notification.eType.tInfo)));
									_lastExpirationNotification = DateTime.Now;
								}
								break;
							case eUserAccountStatus.sExpired:
								_app.SetState(RechargeState.GetInstance());
								break;
							case eUserAccountStatus.sDisabled:
								_app.SetState(DisabledState.GetInstance());
								break;
							case eUserAccountStatus.sNotRegistered:
								_app.SetState(RegistrationState.GetInstance());
								break;
							default:
								break;
						}
					}
					break;
				}
			}
		}
	
		public override void HandleUIEvent(object sender, UIEventArgs e)
		{
			switch(e.Type)
			{
				// UI events are ignored in this state.
				default:
					// do nothing
					break;
			}
		}
	
		public override void HandleInternalEvent(object sender, InternalEventArgs e)
		{
			
		}
		
		public override void HandleErrorEvent(object sender, ErrorEventArgs e)
		{
			
		}
		
		public override string ToString()
		{
			return "ReadyState";
		}
	
		protected static ReadyState _this = null;
	}
}
