using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Jaltalia.Io;
using Jaltalia.Probability;

namespace Jaltalia.ComponentModel
{
	/// <summary>
	///     Converts an image to a base64 encoded string.
	/// </summary>
	public static class ImageConverter
	{
		/// <summary>
		///     Converts the image to a base64 encoded string.
		/// </summary>
		/// <param name="image">The image to convert.</param>
		/// <param name="format">The format the image to be converted to.</param>
		/// <returns>The image as base 64 encoded string.</returns>
		public static string ToString(Image image, ImageFormat format = null)
		{
			// A null image gives null rather than an exception.
			if (image == null)
			{
				return null;
			}

			using (var stream = IoHelper.CreateRecyclableMemoryStream())
			{
				// With no format given, the image is saved in its original format.
				image.Save(stream, format ?? image.RawFormat);
				// An empty save result gives null. GetBuffer can be longer than the written data,
				// so only Position bytes are encoded.
				return stream.Position == 0
					? null
					: Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Position);
			}
		}

		/// <summary>
		///     Converts an image bytearray to a base64 encoded string.
		/// </summary>
		/// <param name="imageContent">Content of the image.</param>
		/// <param name="format">The format the image to be converted to.</param>
		/// <returns>
		///     The image as base 64 encoded string.
		/// </returns>
		public static string ToString(byte[] imageContent, ImageFormat format = null)
		{
			if (imageContent == null)
			{
				return null;
			}

			using (var stream = new MemoryStream(imageContent))
			{
				// The stream is disposed right after the conversion, so the image is fully saved
				// before its source stream closes.
				return ToString(Image.FromStream(stream), format);
			}
		}

		/// <summary>
		///     Returns a data uri for an image string.
		/// </summary>
		/// <param name="imageValue">The image value.</param>
		/// <returns>A string that can be parsed as a data uri.</returns>
		public static string GetInlineImageString(string imageValue)
		{
			// The MIME type is always png, whatever format the value was encoded in.
			return "data:image/png;base64, " + imageValue;
		}

		/// <summary>
		/// Creates random noisy image content.
		/// </summary>
		/// <param name="width">width of image.</param>
		/// <param name="height">height of image.</param>
		/// <param name="imageFormat">The image format.</param>
		/// <returns>The image content in the requested format. defaults to Png.</returns>
		[SuppressMessage("Security", "CA5394:Do not use insecure randomness")]
		public static byte[] CreateRandomImageBytes(int width = 100, int height = 100, ImageFormat imageFormat = null)
		{
			if (imageFormat == null)
			{
				imageFormat = ImageFormat.Png;
			}
			// Indexed 8bpp format uses one byte per pixel, so width * height bytes are needed. The
			// rented buffer may be larger than that.
			var rnd = IoHelper.Rent<byte>(width * height);
			try
			{
				PseudoRandom.NextBytes(rnd);
				using (var bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed))
				{
					var imgData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
					                      ImageLockMode.WriteOnly,
					                      bitmap.PixelFormat);
					try
					{
						for (int i = 0; i < imgData.Height; i++)
						{
							// Rows are copied one at a time because Stride can be wider than Width
							// because of padding.
							Marshal.Copy(rnd, i*bitmap.Width, imgData.Scan0 + i*imgData.Stride, bitmap.Width);
						}
					}
					finally
					{
						bitmap.UnlockBits(imgData);
					}

					// The starting capacity is 1.2 times the pixel count, for example 12000 bytes
					// for a 100x100 image; the stream grows if needed.
					using (var stream = IoHelper.CreateRecyclableMemoryStream(null, (int) (width*height*1.2)))
					{
						bitmap.Save(stream, imageFormat);
						return stream.ToArray();
					}
				}
				
			}
			finally
			{
				// The buffer goes back to the pool even if the bitmap work throws.
				IoHelper.Return(rnd, true);
			}
		}
	}
}
