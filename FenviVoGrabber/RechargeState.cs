/*
 * The state for an expired account. On entry it stops the scheduler, which also stops every
 * grabber, and shows the expiry status and a warning popup. Each valid presence-server ping reply
 * either returns the app to authentication, once the account is valid or about to expire, or moves
 * it to the disabled or registration state. UI, internal and error events are ignored.
 */
using System;

using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	internal class RechargeState : ConnectedState
	{
		public static RechargeState GetInstance()
		{
			if(_this == null)
			{
				_this = new RechargeState(GrabControl.eState.sRecharge);
			}
			return _this;
		}
		
		protected RechargeState(GrabControl.eState state) : base(state) { }
		public override void Init(GrabControl app)
		{
			Logger.WriteLog("Entering " + this, Logger.LL_INFO);
			_app = app;
			// Grabbers are stopped before the UI is told the state changed.
			_app.StopScheduledTasks();
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tControlStateChanged, (byte)_state));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Service is expired"));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification("Service is expired", -1, Notification.eType.tWarning)));
		}
		
		public override void UnInit()
		{
			Logger.WriteLog("Leaving " + this, Logger.LL_INFO);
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
						// An expired status keeps this state, and any unlisted status is ignored
						// too.
						switch(msg.UserAccountStatus)
						{
							case eUserAccountStatus.sValid:
							case eUserAccountStatus.sAboutToExpire:
								// Authentication is entered again instead of ready, so the session
								// is re-established before grabbing resumes.
								_app.SetState(AuthenticationState.GetInstance());
								break;
							case eUserAccountStatus.sExpired:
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
				}
				break;
			}
		}
	
		public override void HandleUIEvent(object sender, UIEventArgs e)
		{
		}
	
		public override void HandleInternalEvent(object sender, InternalEventArgs e)
		{
		}
		
		public override void HandleErrorEvent(object sender, ErrorEventArgs e)
		{
		}
		
		public override string ToString()
		{
			return "RechargeState";
		}
	
		protected static RechargeState _this = null;
	}
}
