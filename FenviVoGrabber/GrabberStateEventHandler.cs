/*
 * Declares the handler signature for events that carry GrabberStateEventArgs.
 */
#region Using Directives


#endregion

namespace FenviVo.Grabber
{
	#region GrabberStateEventHandler

	public delegate void GrabberStateEventHandler(object sender, GrabberStateEventArgs e);

	#endregion
}
