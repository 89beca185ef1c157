using System.Drawing;

namespace GrabControlAPI
{
	public class ImageScaler
	{
		/// <summary>
		/// A copy of the image drawn size by size pixels. The image itself is disposed, which
		/// releases the file it was loaded from.
		/// </summary>
		public static Image ScaleImage(Image image, int size)
		{
			using (image)
				return new Bitmap(image, size, size);
		}
	}
}
