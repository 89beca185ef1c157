using System;
using System.Windows.Forms;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	/// <summary>
	/// One row of a grabber's status log: the time, in the user's time format, the state and its
	/// description.
	/// </summary>
	public class GrabberStateItem : ListViewItem
	{
		public GrabberStateItem(eGrabberState state, string description, UISettings settings)
			: base(DateTime.Now.ToString(settings.TimeFormat))
		{
			this.SubItems.Add(SystemDefinitions.GrabberStateToString(state));
			this.SubItems.Add(description);
		}
	}
}
