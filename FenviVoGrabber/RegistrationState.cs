/*
 * The state for an unregistered user. Entry clears the stored login and password, and a tRegister
 * UI event sends a RegistrationReq built from Settings.User and starts a timer that resends it
 * every two seconds. A valid or about-to-expire response saves settings and moves to
 * authentication. Any other status stops the resends, shows the server's error text and asks the
 * UI to collect user info again. Ping replies move to recharge or disabled when the account status
 * says so.
 */
using System;
using System.Threading;

using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	internal class RegistrationState : ConnectedState
	{
		public static RegistrationState GetInstance()
		{
			if(_this == null)
			{
				_this = new RegistrationState(GrabControl.eState.sRegistration);
			}
			return _this;
		}
		
		/// <summary>
		/// Runs only between a register request and its response or leaving the state.
		/// </summary>
		protected Timer _controlTimer = null;
		
		protected RegistrationState(GrabControl.eState state) : base(state) { }
		public override void Init(GrabControl app)
		{
			Logger.WriteLog("Entering " + this, Logger.LL_INFO);
			_app = app;
			// Requests carry whatever Settings.User holds when they are built, so the UI must fill
			// these in before registering.
			_app.Settings.User.Login = "";
			_app.Settings.User.Password = "";
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tControlStateChanged, (byte)_state));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Welcome to \"www.streamhost.example\", please register"));
		}
		
		public override void UnInit()
		{
			// Stopping here ends the resends once a successful response has switched state.
			StopControlTimer();
			Logger.WriteLog("Leaving " + this, Logger.LL_INFO);
		}
		
		protected void StartControlTimer()
		{
			StopControlTimer();
			// Any earlier timer is disposed first, so repeated register clicks leave one timer;
			// the first resend comes after 2000 ms, then every 2000 ms.
			_controlTimer = new Timer(new TimerCallback(OnControlTimer), null, 2000, 2000);
		}
		
		protected void StopControlTimer()
		{
			if(_controlTimer != null)
			{
				_controlTimer.Dispose();
				_controlTimer = null;
			}
		}
		
		protected void OnControlTimer(object state)
		{
			// Runs on a thread-pool thread, independent of the net event lock.
			_app.NetHandler.SendMessageToPresenceServer(new RegistrationReq(eOriginatorType.oGrabber, _app.Settings.User));
		}	

		public override void HandleNetEvent(object sender, NetEventArgs e)
		{
			base.HandleNetEvent(sender, e);
			switch(NetMessage.ExtractID(e.Data))
			{
				case PingReply.ID:
				{
					PingReply msg = new PingReply(e.Data);
					
					if(msg.IsValid && eOriginatorType.oPresenceServer == msg.OriginatorType)
					{
						_app.HandlePingReply(msg);
						switch(msg.UserAccountStatus)
						{
							case eUserAccountStatus.sExpired:
								_app.SetState(RechargeState.GetInstance());
								break;
							case eUserAccountStatus.sDisabled:
								_app.SetState(DisabledState.GetInstance());
								break;
							default:
								break;
						}
					}
					break;
				}
				//watch out for Registration response
				case RegistrationResp.ID:
				{
					RegistrationResp msg = new RegistrationResp(e.Data);
					if(msg.IsValid && eOriginatorType.oPresenceServer == msg.OriginatorType)
					{
						switch(msg.UserAccountStatus)
						{
							case eUserAccountStatus.sValid:
							case eUserAccountStatus.sAboutToExpire:
								// Settings are saved before the switch, so the registered
								// credentials persist.
								_app.Settings.Save();
								_app.SetState(AuthenticationState.GetInstance());
								break;
							default:
								StopControlTimer();
								_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, msg.ErrorDescription));
								// The popup uses the server's error text with a 10000 timeout
								// value.
								_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification(msg.ErrorDescription, 10000, Notification.eType.tError)));
								_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tCollectUserInfo));
								StopControlTimer();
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
				case UIEventArgs.eType.tRegister:
				{
					_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Registering, please wait..."));
					_app.NetHandler.SendMessageToPresenceServer(new RegistrationReq(eOriginatorType.oGrabber, _app.Settings.User));
					StartControlTimer();
					break;
				}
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
			return "RegistrationState";
		}
	
		protected static RegistrationState _this = null;
	}
}
