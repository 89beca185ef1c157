/*
 * Event data pairing a grabber state with an optional description, which stays an empty string
 * when the one-argument constructor is used.
 */
namespace FenviVo.Grabber
{
	using System;
	using FenviVo.Common;

	/// <summary>
	/// Description of GrabberStateEventArgs.
	/// </summary>
	public class GrabberStateEventArgs : EventArgs
	{
		private eGrabberState _state = eGrabberState.sIdle;
		private string _description = "";
		public eGrabberState State { get{ return _state; } }
		public string Description { get{ return _description; } }

		public GrabberStateEventArgs(eGrabberState state) {
			_state = state;
		}
		public GrabberStateEventArgs(eGrabberState state, string description) {
			_state = state;
			_description = description;
		}

		/// <summary>
		/// Appends the description only when it is non-empty: sError with "no device" gives
		/// "sError, description: no device", while the default gives just "sError".
		/// </summary>
		public override string ToString() {
			if ( !_description.Equals("") ) {
				return _state.ToString() + ", description: " + _description;
			}
			return _state.ToString();
		}
	}
}
