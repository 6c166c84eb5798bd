using System.IO;
using System.Windows.Media.Imaging;

namespace Demo_DataBase
{
	/// <summary>
	/// Conversions between encoded image bytes, WPF images and System.Drawing images.
	/// </summary>
	public static class Util
	{
		/// <summary>The image encoded in data; null for null or empty data.</summary>
		public static BitmapImage ByteArray2Image(byte[] data)
		{
			if (data == null || data.Length == 0)
				return null;
			BitmapImage image = new BitmapImage();
			using (MemoryStream stream = new MemoryStream(data))
			{
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
			}
			image.Freeze();
			return image;
		}

		/// <summary>The image encoded as PNG; null for null.</summary>
		public static byte[] Image2ByteArray(BitmapImage image)
		{
			if (image == null)
				return null;
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (MemoryStream stream = new MemoryStream())
			{
				encoder.Save(stream);
				return stream.ToArray();
			}
		}

		/// <summary>The image encoded as PNG.</summary>
		public static byte[] Drawing2ByteArray(System.Drawing.Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}
}
