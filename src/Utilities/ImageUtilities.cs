using System.IO;
using System.Windows.Media.Imaging;

namespace TelveLin.Installer.Utilities
{
	public static class ImageUtilities
	{
		/// <summary>
		/// The image is decoded at once and frozen, so the stream can be closed and the image
		/// used on any thread.
		/// </summary>
		public static BitmapImage LoadImage(byte[] data)
		{
			var image = new BitmapImage();

			using(var stream = new MemoryStream(data))
			{
				image.BeginInit();
				image.CacheOption  = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
			}

			image.Freeze();
			return image;
		}
	}
}
