/*
 * Converts System.Drawing images to and from byte blobs. Each image is saved in its own format
 * when an encoder exists, and as PNG otherwise.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;

	using Jaltalia.Mapping.Internal;

	internal sealed class ImageMapper : BlobMapper<Image>
	{
		private ImageMapper()
		{
		}

		/// <summary>
		/// Built once from the installed GDI+ encoders and keyed by format GUID, so looking up an
		/// encoder for an image's RawFormat is a dictionary hit.
		/// </summary>
		private static readonly Dictionary<Guid, ImageCodecInfo> encoders = ImageCodecInfo.GetImageEncoders().ToDictionary(info => info.FormatID);
		private static readonly ImageCodecInfo defaultEncoder = encoders[ImageFormat.Png.Guid];

		private static ImageCodecInfo FindEncoder(ImageFormat format)
		{
			// Formats with no encoder, such as the in-memory bitmap format, fall back to PNG.
			if (encoders.TryGetValue(format.Guid, out var encoder)) { return encoder; }
			return defaultEncoder;
		}

		public override Image GetMemberValue(byte[] underlyingData)
		{
			if (underlyingData.IsNullOrEmpty()) { return null; }
			// The stream is left open because an Image created by Image.FromStream reads from its
			// stream for the image's whole lifetime.
			var stream = new MemoryStream(underlyingData, false);
			return Image.FromStream(stream);
		}

		public override Blob ToField(Image member, bool throwExceptionOnError)
		{
			if (member == null) { return default; }
			using (var stream = new MemoryStream())
			{
				member.Save(stream, FindEncoder(member.RawFormat), null);
				// An image that writes no bytes maps to the default Blob, the same as a null
				// image.
				return stream.Length > 0 ? new Blob(stream.ToArray(), member) : default;
			}
		}

		internal static ImageMapper Default { get; } = new ImageMapper();
	}
}
