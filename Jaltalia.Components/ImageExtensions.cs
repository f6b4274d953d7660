/*
 * Compares two images by their content. The same reference counts as equal; otherwise
 * ImageConverter encodes both to byte arrays and the arrays are compared byte by byte.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Security.Principal;

namespace Jaltalia
{
    public static class ImageExtensions
    {
        public static bool IsEqual(this Image image1, Image image2)
        {
            if (ReferenceEquals(image1, image2))
            {
                return true;
            }

            ImageConverter converter = new ImageConverter();
            byte[] bytes1 = (byte[])converter.ConvertTo(image1, typeof(byte[]));
            byte[] bytes2 = (byte[])converter.ConvertTo(image2, typeof(byte[]));

            // If either conversion yields null, the result is false.
            return bytes1 != null && bytes2 != null && bytes1.SequenceEqual(bytes2);
        }
    }
}
