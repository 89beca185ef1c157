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
			Logger.WriteLog("Entering " + this, (UInt64)Logger.eLogCommon.Journal);
			_app = app;
			_app.StopScheduledTasks();
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.StateLine, (byte)_state));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.StatusLine, "Service is expired"));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.ShowNotification, new Notification("Service is expired", -1, Notification.eType.WarningMessage)));
		}
		
		public override void UnInit()
		{
			Logger.WriteLog("Leaving " + this, (UInt64)Logger.eLogCommon.Journal);
		}
		
		public override void HandleNetEvent(object sender, NetEventArgs e)
		{
			base.HandleNetEvent(sender, e);
			UInt16 msgId = NetMessage.ExtractID(e.Data);
			switch(msgId)
			{
				case (UInt16)ePresenceServerMessages.PingReplyMsg:
				{
					PingReply msg = new PingReply(e.Data);
					
					if(msg.IsValid && eOriginatorType.PresenceServer == msg.OriginatorType)
					{
						_app.HandlePingReply(msg);
						switch((eUserAccountStatus)msg.UserAccountStatus)
						{
							case eUserAccountStatus.Active:
							case eUserAccountStatus.AboutToExpire:
								_app.SetState(AuthenticationState.GetInstance());
								break;
							case eUserAccountStatus.Expired:
								break;
							case eUserAccountStatus.Missing:
								_app.SetState(DisabledState.GetInstance());
								break;
							case eUserAccountStatus.Unknown:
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
