/*
 * Base for the grabber's connection states: each subclass fixes its state code at construction,
 * receives the controller in Init, and overrides only the net, UI, internal or error handlers it
 * reacts to, while the others do nothing.
 */
namespace FenviVo.Grabber
{
	using FenviVo.Common;
	using FenviVo.Events;

	/// <summary>
	/// Application state.
	/// </summary>
	public abstract class AppState
	{
		protected GrabControl _app = null;
		protected GrabControl.eState _state = GrabControl.eState.sDisconnected;
		public GrabControl.eState State { get{ return _state; } }

		protected AppState(GrabControl.eState state)
		{
			_state = state;
		}
		public abstract void Init(GrabControl app);
		public abstract void UnInit();
		public virtual void HandleNetEvent(object sender, NetEventArgs e){}
		public virtual void HandleUIEvent(object sender, UIEventArgs e){}
		public virtual void HandleInternalEvent(object sender, InternalEventArgs e){}
		public virtual void HandleErrorEvent(object sender, ErrorEventArgs e){}
	}
}
