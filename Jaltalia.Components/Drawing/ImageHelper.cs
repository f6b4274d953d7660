using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Jaltalia.Drawing
{
    /// <summary>
    /// Produces JPEG bytes from System.Drawing images.
    /// </summary>
    public static class ImageHelper
    {
        // Remark 15.02.2022:
        // This approach was mostly taken from the following article:
        // https://msdn.microsoft.com/library/asctw7k6(VS.80).aspx
        // it is compliant with FxCop 1.35
        // Solution due to: http://www.codeproject.com/cs/media/imageresize.asp
        static readonly ImageCodecInfo jpegCodecInfo = ImageCodecInfo.GetImageEncoders().First(info => info.MimeType == "image/jpeg");

        /// <summary>Scales an Image to a JPEG with a specific size/quality.</summary>
        /// <remarks>
        /// <para>
        /// Byte array cannot be empty and will throw a argument null exception
        /// if it is, when trying to create a Image from it.
        /// </para>
        /// </remarks>
        public static byte[] Scale(this Image image, int targetSize, int targetQuality)
        {
            if(image == null)
                throw new ArgumentNullException("image");

            // Keeps the aspect ratio with the longer side set to targetSize: 4000x3000 at 800
            // gives 800x600, and 3000x4000 gives 600x800. The short side is truncated and can
            // reach 0 for very narrow images, which Bitmap rejects.
            var resized = image.Width >= image.Height
                ? new Size(targetSize, (int)((float)targetSize * image.Height / image.Width))
                : new Size((int)((float)targetSize * image.Width / image.Height), targetSize);

            using(var resizedBitmap = new Bitmap(image, resized))
                return resizedBitmap.ChangeQuality(targetQuality);
        }

        /// <summary>Changes the size of an Image to a JPEG with a specific quality (0 = worst/smallest to 100 = perfect/largest).</summary>
        /// <remarks>
        /// <para>
        /// This is a stop-gap solution because some SCC machines do not
        /// support newer methods for jpeg compression.
        /// </para>
        /// <para>
        /// Byte array cannot be empty and will throw a argument null exception
        /// if it is, when trying to create a Image from it.
        /// </para>
        /// </remarks>
        public static byte[] ChangeQuality(this Image image, int targetQuality)
        {
            // The quality is passed to the encoder as given; values outside 0 to 100 are not
            // checked here.
            if(image == null)
                throw new ArgumentNullException("image");

            using(var encoderParameters = new EncoderParameters(1))
            using(var encoderParameter = new EncoderParameter(Encoder.Quality, targetQuality))
            using(var stream = new MemoryStream())
            {
                encoderParameters.Param[0] = encoderParameter;
                image.Save(stream, jpegCodecInfo, encoderParameters);
                // ToArray copies the buffer, so the bytes stay valid after the stream is disposed.
                return stream.ToArray();
            }
        }
    }
}
