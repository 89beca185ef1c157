/*
 * Holding state entered when the account is disabled or a required update is reported. Init only
 * announces the state to the UI, and UI events are ignored. It does not call the ConnectedState
 * handler, so status and activation requests go unanswered. The next presence-server ping
 * reporting not registered, valid, about to expire or expired moves it to registration,
 * authentication or recharge.
 */
namespace FenviVo.Grabber
{
	using FenviVo.Generic;
	using FenviVo.Common;
	using FenviVo.Events;
	using FenviVo.Net;

	/// <summary>
	/// Description of DisabledState.
	/// </summary>
	internal class DisabledState : ConnectedState
	{
		public static DisabledState GetInstance() {
			if ( null == _this ) {
				_this = new DisabledState(GrabControl.eState.sDisabled);
			}
			return _this;
		}
		protected DisabledState(GrabControl.eState state):base(state){}
		protected static DisabledState _this = null;

		public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + ToString(), Logger.LL_INFO);
			_app = app;
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tControlStateChanged, (byte)_state));
		}
		public override void UnInit() {
            Logger.WriteLog("Leaving " + ToString(), Logger.LL_INFO);
        }
		/// <summary>
		/// Pings are still forwarded to the controller; a ping reporting sDisabled, or any status
		/// without a case here, keeps this state.
		/// </summary>
		public override void HandleNetEvent(object sender, NetEventArgs e) {
			switch ( NetMessage.ExtractID(e.Data) ) {
				case PingReply.ID :
					PingReply pingr = new PingReply(e.Data);
					if ( pingr.IsValid ) {
						switch ( pingr.OriginatorType ) {
							case eOriginatorType.oPresenceServer :
								_app.HandlePingReply(pingr);
								switch ( pingr.UserAccountStatus ) {
									case eUserAccountStatus.sNotRegistered :
										_app.SetState( RegistrationState.GetInstance() );
										break;
									case eUserAccountStatus.sValid :
									case eUserAccountStatus.sAboutToExpire :
										_app.SetState( AuthenticationState.GetInstance() );
										break;
									case eUserAccountStatus.sExpired :
										_app.SetState( RechargeState.GetInstance() );
										break;
								}
								break;
						}
					}
					break;
			}
		}
		public override void HandleUIEvent(object sender, UIEventArgs e) {}
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}
		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}
		public override string ToString() { return "DisabledState"; }
	}
}
