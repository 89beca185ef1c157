using System.Drawing;

namespace GrabControlAPI
{
	public class ImageScaler
	{
		/// <summary>
		/// A copy of the image drawn size by size pixels.
		/// </summary>
		public static Image ScaleImage(Image image, int size)
		{
			return new Bitmap(image, size, size);
		}
	}
}
