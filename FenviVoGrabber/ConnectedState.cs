/*
 * Shared behaviour for the states reached once the presence server answers. It forwards
 * presence-server pings to the controller and moves to the disabled state when a newer version is
 * required. It answers status queries with one entry per grabber, records the external IP and
 * redistributes each grabber's status. It also starts or stops a grabber on a remote activation
 * request. Subclasses call this handler first and then handle their own messages, and status
 * queries go unanswered until an external IP is known.
 */
using System;

namespace FenviVo.Grabber
{
	using System.Collections;
	using System.Net;
    using System.Windows.Forms;
    using FenviVo.Generic;
	using FenviVo.Common;
	using FenviVo.Net;
	using FenviVo.Events;

	/// <summary>
	/// Description of ConnectedState.
	/// </summary>
	internal abstract class ConnectedState : AppState
	{
		protected ConnectedState(GrabControl.eState state):base(state){}
		public override void Init(GrabControl app) {
            Logger.WriteLog("Entering " + ToString(), Logger.LL_INFO);
			_app = app;
		}
		public override void UnInit() {
            Logger.WriteLog("Leaving " + ToString(), Logger.LL_INFO);
		}
		public override void HandleNetEvent(object sender, NetEventArgs e) {
			// default handling
			base.HandleNetEvent(sender, e);
			// Dispatches on the ID read from the raw bytes; each case reparses the whole buffer
			// into its typed message and acts only when IsValid is true.
			switch ( NetMessage.ExtractID(e.Data) ) {
				case PingReply.ID :
					PingReply pingr = new PingReply(e.Data);
					if ( pingr.IsValid ) {
						switch ( pingr.OriginatorType ) {
							case eOriginatorType.oPresenceServer :
								_app.HandlePingReply(pingr);
								// A required update is treated as blocking: the UI gets a notice
								// and status text, and the controller moves to DisabledState,
								// which still processes pings.
								if ( eVersionUpdateStatus.vNewerRequired == pingr.VersionUpdate ) {
                                    _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification("Newer version must be installed, visit homepage for details", 20000)));
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tSetStatusMessage, "Update required"));
									_app.SetState( DisabledState.GetInstance() );
								}
								break;
						}
					}
					break;
				case GrabberStatusReq.ID :
					// The IP is set by the ExternalIpResp case below; until then a status query is
					// dropped without a reply.
					if ( _app.ExternalIP != null ) {
						GrabberStatusReq req = new GrabberStatusReq(e.Data);
						if ( req.IsValid ) {
							ArrayList data = new ArrayList();
							foreach ( Grabber grabber in _app.Grabbers ) {
								// The last error text is sent only for grabbers in sError; every
								// other grabber reports an empty description.
								data.Add( new GrabberStatus( _app.ExternalIP, Dns.GetHostName(), grabber.Profile.Alias, grabber.Profile.Grabber,
                                                             grabber.Profile.EncoderProfile.Key, grabber.Profile.PublishingPoint,
                                                             grabber.Profile.On.ToString(), grabber.Profile.Off.ToString(), grabber.Profile.AlwaysOn,
                                                             grabber.State, grabber.Guid, grabber.Profile.SaveCapture,
                                                             (eGrabberState.sError == grabber.State ?
                                                              grabber.LastErrorDescription : "")));
							}
							// The reply carries this client's login and echoes req.User from the
							// query alongside the per-grabber list.
							_app.NetHandler.SendMessageToPresenceServer( new GrabberStatusResp(eOriginatorType.oGrabber, _app.Settings.User.Login, data, req.User) );
						}
					}
					break;
				case ExternalIpResp.ID :
					ExternalIpResp resp = new ExternalIpResp(e.Data);
					if ( resp.IsValid ) {
						// The address is stored before the loop, so every DistributeGrabberStatus
						// call runs with the new value already set.
						_app.ExternalIP = resp.ExternalIP;
						foreach ( Grabber grabber in _app.Grabbers ) {
							_app.DistributeGrabberStatus(grabber);
						}
					}
					break;
                case GrabberActivationReq.ID :
                    GrabberActivationReq activationReq = new GrabberActivationReq(e.Data);
                    if ( activationReq.IsValid ) {
                        foreach ( Grabber grabber in _app.Grabbers ) {
                            // Compares GUIDs after uppercasing both sides, so lowercase and
                            // uppercase hex forms of the same GUID match; the loop breaks after
                            // the first match.
                            if ( grabber.Guid.ToString().ToUpper().Equals(activationReq.Grabber.ToUpper()) ) {
                                switch ( activationReq.Mode ) {
                                    case eMode.mOn :
                                        // Only idle or errored grabbers are started; a grabber in
                                        // any other state skips the start and gets the common
                                        // reply below with its current state.
                                        if ( (eGrabberState.sIdle == grabber.State) ||
                                             (eGrabberState.sError == grabber.State) ) {
                                            // A system administrator's request skips the
                                            // controller's CanGrabberBeStarted policy check.
                                            if ( (eOriginatorType.oSystemAdministrator == activationReq.OriginatorType) ||
                                                 _app.CanGrabberBeStarted(grabber) ) {
                                                // The capture flag from the request is written into
                                                // the profile before Start runs.
                                                grabber.Profile.SaveCapture = activationReq.Capture;
                                                grabber.Start();
                                                _app.DistributeGrabberActivationReport(grabber, eMode.mOn, eActivationType.aRemote);
                                            } else {
                                                // A refusal is tunnelled to the requester's IP with
                                                // sError and the policy message, then the method
                                                // returns, skipping the common reply.
                                                _app.NetHandler.SendMessageToPresenceServer( new TunnelTransporter(
                                                    eOriginatorType.oGrabber, activationReq.OriginatorIP,
                                                    new GrabberActivationResp( eOriginatorType.oGrabber, grabber.Guid.ToString().ToUpper(), eGrabberState.sError,
                                                    "Cannot start due to the service policy (simultaneous cameras quantity or quality level)" ).Serialize()));
                                                return;
                                            }
                                        }
                                        break;
                                    case eMode.mOff :
                                        // Off stops the grabber unconditionally, whatever its
                                        // current state.
                                        grabber.Stop();
                                        _app.DistributeGrabberActivationReport(grabber, eMode.mOff, eActivationType.aRemote);
                                        break;
                                }
                                // Common reply for both modes and for any other mode value: the
                                // grabber's state after the action plus its last error
                                // description, tunnelled back to the requester's IP.
                                _app.NetHandler.SendMessageToPresenceServer( new TunnelTransporter(
                                    eOriginatorType.oGrabber, activationReq.OriginatorIP,
                                    new GrabberActivationResp( eOriginatorType.oGrabber, grabber.Guid.ToString().ToUpper(), grabber.State,
                                    grabber.LastErrorDescription ).Serialize()));
                                break;
                            }
                        }
                    }
                    break;
			}
		}
		public override void HandleUIEvent(object sender, UIEventArgs e) {
			// default handling
			base.HandleUIEvent(sender, e);
		}
		public override void HandleInternalEvent(object sender, InternalEventArgs e) {}
		public override void HandleErrorEvent(object sender, ErrorEventArgs e) {}
		public override string ToString() { return "ConnectedState"; }
	}
}
