/*
 * A button that paints its own background and swaps images when disabled. The constructor draws a
 * white-to-steel-blue gradient into a bitmap sized to the button. Image and DisabledImage shadow
 * the base image; every setter and every change of Enabled goes through UpdateImage, which decides
 * what the base Button actually shows.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GrabControlAPI
{
	/// <summary>
	/// A flat button, 80 px wide, on a vertical gradient, with its image left of the text. While
	/// disabled it shows DisabledImage when one is set.
	/// </summary>
	public class GradientButton : Button
	{
		private Image _image = null;
		private Image _disabledImage = null;

		public GradientButton() : this("")
		{
		}

		public GradientButton(string text)
		{
			this.Text = text;
			this.Size = new Size(80, 24);
			this.FlatStyle = FlatStyle.Flat;
			this.ImageAlign = ContentAlignment.MiddleLeft;
			this.TextAlign = ContentAlignment.MiddleRight;
			// The bitmap uses the size just set, 80 by 24.
			Bitmap background = new Bitmap(this.Width, this.Height);
			using(Graphics g = Graphics.FromImage(background))
			using(LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, this.Width, this.Height),
				Color.White, Color.LightSteelBlue, LinearGradientMode.Vertical))
			{
				g.FillRectangle(brush, 0, 0, this.Width, this.Height);
			}
			this.BackgroundImage = background;
		}

		/// <summary>
		/// Hides Button.Image so that setting it goes through UpdateImage.
		/// </summary>
		public new Image Image
		{
			get{return _image;}
			set{_image = value; UpdateImage();}
		}

		public Image DisabledImage
		{
			get{return _disabledImage;}
			set{_disabledImage = value; UpdateImage();}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Choosing the image before the base call means Enabled-changed handlers already see
			// the right one.
			UpdateImage();
			base.OnEnabledChanged(e);
		}

		private void UpdateImage()
		{
			// Disabled with DisabledImage set shows DisabledImage; disabled without one, or
			// enabled, shows Image.
			base.Image = (!this.Enabled && _disabledImage != null) ? _disabledImage : _image;
		}
	}
}
