/*
 * Drives the login step: Init reports the state to the UI, shows a status message, sends an
 * authentication request for the configured user and starts a timer that resends it every two
 * seconds. A successful presence-server reply marks the settings authenticated and switches to
 * ReadyState. A failed reply shows the error, asks the UI for credentials and stops the timer. A
 * later UI authenticate event then restarts the cycle. Pings, status queries and activation
 * requests are still handled through the inherited ConnectedState handler.
 */
namespace FenviVo.Grabber
{
	using System;
	using System.Threading;
    using System.Windows.Forms;
    using FenviVo.Generic;
	using FenviVo.Common;
	using FenviVo.Net;
	using FenviVo.Events;

	/// <summary>
	/// Description of AuthenticationState.
	/// </summary>
	internal class AuthenticationState : ConnectedState
	{
		/// <summary>
		/// Lazily creates one shared instance and returns the same object on later calls, so its
		/// timer and _app fields persist from one entry into this state to the next.
		/// </summary>
		public static AuthenticationState GetInstance() {
			if ( null == _this ) {
				_this = new AuthenticationState(GrabControl.eState.sAuthentication);
			}
			return _this;
		}
		protected AuthenticationState(GrabControl.eState state):base(state){}
		protected static AuthenticationState _this = null;
		protected System.Threading.Timer _controlTimer = null;

		public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + ToString(), Logger.LL_INFO);
			_app = app;
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tControlStateChanged, (byte)_state));
            _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Authenticating..."));
			_app.NetHandler.SendMessageToPresenceServer( new AuthenticationReq(eOriginatorType.oGrabber, _app.Settings.User) );
			StartControlTimer();
		}
		public override void UnInit() {
			StopControlTimer();
            Logger.WriteLog("Leaving " + ToString(), Logger.LL_INFO);
		}
		/// <summary>
		/// Disposes any running timer first so a restart never leaves two timers resending; the
		/// first tick comes after 2000 ms, then every 2000 ms.
		/// </summary>
		protected void StartControlTimer() {
			StopControlTimer();
			_controlTimer = new System.Threading.Timer(new TimerCallback(this.OnControlTimer), null, 2000, 2000);
		}
		protected void StopControlTimer() {
			if ( null != _controlTimer ) {
				_controlTimer.Dispose();
				_controlTimer = null;
			}
		}
		/// <summary>
		/// Runs on a System.Threading.Timer callback thread, repeating the same request that Init
		/// and the UI handler send.
		/// </summary>
		protected void OnControlTimer(object state) {
			_app.NetHandler.SendMessageToPresenceServer( new AuthenticationReq(eOriginatorType.oGrabber, _app.Settings.User) );
		}
		public override void HandleNetEvent(object sender, NetEventArgs e) {
			// default handling
			base.HandleNetEvent(sender, e);
			// specific actions
			switch ( NetMessage.ExtractID(e.Data) ) {
				case PingReply.ID :
					PingReply pingr = new PingReply(e.Data);
					if ( pingr.IsValid ) {
						switch ( pingr.OriginatorType ) {
							case eOriginatorType.oPresenceServer :
								_app.HandlePingReply(pingr);
								break;
						}
					}
					break;
				// Only replies from the presence server count; any result other than rOk keeps
				// this state but stops the resend timer, so requests pause until the user supplies
				// credentials again.
				case AuthenticationResp.ID :
					AuthenticationResp resp = new AuthenticationResp(e.Data);
					if ( resp.IsValid ) {
						switch ( resp.OriginatorType ) {
							case eOriginatorType.oPresenceServer :
								switch ( resp.Result ) {
									case eAuthenticationResult.rOk :
										_app.Settings.IsAuthenticated = true;
										_app.SetState( ReadyState.GetInstance() );
										break;
									default :
										_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, resp.ErrorDescription));
										_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification(resp.ErrorDescription, Notification.eType.tError)));
                                        _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tCollectCredentials));
										StopControlTimer();
										break;
								}
								break;
						}
					}
					break;
			}
		}
		/// <summary>
		/// Sends the request at once, then StartControlTimer replaces any existing timer and
		/// resumes the two-second resend period.
		/// </summary>
		public override void HandleUIEvent(object sender, UIEventArgs e) {
			switch (e.Type) {
				case UIEventArgs.eType.tAuthenticate :
					_app.NetHandler.SendMessageToPresenceServer( new AuthenticationReq(eOriginatorType.oGrabber, _app.Settings.User) );
					StartControlTimer();
					break;
			}
		}
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}
		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}
		public override string ToString() { return "AuthenticationState"; }
	}
}
