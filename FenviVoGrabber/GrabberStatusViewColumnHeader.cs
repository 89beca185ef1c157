using System.Windows.Forms;

namespace FenviVo.Grabber
{
	/// <summary>
	/// A column of a grabber's status log.
	/// </summary>
	public class GrabberStatusViewColumnHeader : ColumnHeader
	{
		public GrabberStatusViewColumnHeader(string text, int width, HorizontalAlignment alignment)
		{
			this.Text = text;
			this.Width = width;
			this.TextAlign = alignment;
		}
	}
}
