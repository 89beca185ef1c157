/*
 * Declares one delegate for each event-argument class shown here, each taking the sender object
 * and that class, so events can be declared with a typed payload instead of plain EventArgs.
 */
using FenviVo.Generic;

namespace FenviVo.Events
{
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
	public delegate void InternalEventHandler(object sender, InternalEventArgs e);
	public delegate void NetEventHandler(object sender, NetEventArgs e);
	public delegate void UICallbackEventHandler(object sender, UICallbackEventArgs e);
	public delegate void UIEventHandler(object sender, UIEventArgs e);
	public delegate void VideoEventHandler(object sender, VideoEventArgs e);
	public delegate void WaveInDeviceEventHandler(object sender, WaveInDeviceEventArgs e);
}
