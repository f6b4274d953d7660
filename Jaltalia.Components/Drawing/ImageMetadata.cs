/*
 * Reads EXIF and GPS values from the property items of an image. Each constructor copies the
 * PropertyItems array once, and the image is disposed where the constructor created it, so every
 * later read works only on that array. The getters look up an item by tag id and require the
 * expected type code and byte length. They decode ASCII strings, single bytes or unsigned
 * rationals. A missing, mistyped, wrong-length or out-of-range value yields null instead of an
 * exception.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace Jaltalia.Drawing
{
    public sealed partial class ImageMetadata
    {
        private const int GpsLatitudeRefId = 0x1;
        private const int GpsLatitudeId = 0x2;
        private const int GpsLongitudeRefId = 0x3;
        private const int GpsLongitudeId = 0x4;
        private const int GpsAltitudeRefId = 0x5;
        private const int GpsAltitudeId = 0x6;
        private const int GpsTimestampId = 0x7;
        private const int GpsDatestampId = 0x1D;

        private const int EquipmentMakerId = 0x10F;
        private const int EquipmentModelId = 0x110;
        private const int DateModifiedId = 0x132;
        private const int DateTakenId = 0x9003;
        private const int DateDigitizedId = 0x9004;

        /// <summary>
        /// These type codes are compared with PropertyItem.Type; a DecimalsType value is read as
        /// pairs of 32-bit numerator and denominator, 8 bytes per number.
        /// </summary>
        private const short BytesType = 0x1;
        private const short StringType = 0x2;
        private const short DecimalsType = 0x5;

        readonly PropertyItem[] propertyItems;

        public ImageMetadata(Image image)
        {
            if(image == null)
                throw new ArgumentNullException("image");

            propertyItems = image.PropertyItems;
        }

        public ImageMetadata(string filename)
        {
            using(Image image = new Bitmap(filename))
            {
                propertyItems = image.PropertyItems;
            }
        }

        /// <summary>
        /// The Bitmap is disposed right after its items are read; this code does not dispose the
        /// stream.
        /// </summary>
        public ImageMetadata(Stream stream)
        {
            using (Image image = new Bitmap(stream))
            {
                propertyItems = image.PropertyItems;
            }
        }

        #region EXIF

        /// <remarks>
        /// <para>
        /// EquipmentMake may be null.
        /// </para>
        /// </remarks>
        public string? EquipmentMaker => GetString(EquipmentMakerId);

        /// <remarks>
        /// <para>
        /// EquipmentModel may be null.
        /// </para>
        /// </remarks>
        public string? EquipmentModel => GetString(EquipmentModelId);

        /// <summary>Returns the date/time when the image was last modified.</summary>
        /// <remarks>
        /// <para>
        /// NOTE: The format [YYYY:MM:dd HH:mm:ss] is an EXIF specific format.
        /// </para>
        /// <para>
        /// EXIF supports this date/time representation, however it is not mandatory.
        /// </para>
        /// </remarks>
        public DateTime? DateModified => GetDateTime(DateModifiedId);

        /// <summary>Returns the date/time when the image was taken.</summary>
        /// <remarks>
        /// <para>
        /// NOTE: The format [YYYY:MM:dd HH:mm:ss] is an EXIF specific format.
        /// </para>
        /// <para>
        /// EXIF supports this date/time representation, however it is not mandatory.
        /// </para>
        /// </remarks>
        public DateTime? DateTaken => GetDateTime(DateTakenId);

        // what is the difference between DateTaken and DateCreated?
        // http://photo.stackexchange.com/questions/9886/what-is-the-difference-between-dateoriginal-and-createdate-exif-metadata

        /// <summary>Returns the date/time when the image was digitalized.</summary>
        /// <remarks>
        /// <para>
        /// NOTE: The format [YYYY:MM:dd HH:mm:ss] is an EXIF specific format.
        /// </para>
        /// <para>
        /// EXIF supports this date/time representation, however it is not mandatory.
        /// </para>
        /// </remarks>
        public DateTime? DateCreated => GetDateTime(DateDigitizedId);

        #endregion

        #region GPS

        public DateTime? GpsDateTime => GetGpsDateTime();

        public decimal? Latitude => GetLatitude();

        public decimal? Longitude => GetLongitude();

        public decimal? Altitude => GetAltitude();

        #region Helper

        bool TryGetBytes(int id, short type, [MaybeNullWhen(false)][NotNullWhen(true)] out byte[]? bytes)
        {
            // Only the first item with the id is used, and an item that exists with another type
            // code counts as missing.
            var item = propertyItems.FirstOrDefault(propertyItem => propertyItem.Id == id);
            var success = item != null && item.Type == type;
            bytes = success ? item!.Value : null;
            return success;
        }

        bool TryGetBytes(int id, short type, int length, [MaybeNullWhen(false)][NotNullWhen(true)] out byte[]? bytes)
        {
            // The length check guards the fixed offsets read later, e.g. 8 bytes for one rational
            // and 24 for three.
            var success = TryGetBytes(id, type, out bytes) && bytes!.Length == length;
            if(!success)
                bytes = null;

            return success;
        }

        static uint GetUInt(byte[] bytes, int startIndex)
        {
            // BitConverter reads the four bytes in the byte order of the running machine.
            return BitConverter.ToUInt32(bytes, startIndex);
        }

        static bool TryGetDecimal(byte[] bytes, int startIndex, out decimal value)
        {
            var numerator = GetUInt(bytes, startIndex);
            var denominator = GetUInt(bytes, startIndex + 4);
            // A zero denominator fails with value zero instead of dividing by zero; a numerator of
            // 3 and a denominator of 2 give 1.5.
            var success = denominator >= decimal.One;
            value = success ? (decimal)numerator / denominator : decimal.Zero;
            return success;
        }

        bool TryGetByte(int id, out byte value)
        {
            var success = TryGetBytes(id, BytesType, 1, out var bytes);
            value = success ? bytes![0] : default;
            return success;
        }

        bool TryGetDecimal(int id, out decimal value)
        {
            value = default;
            return TryGetBytes(id, DecimalsType, 8, out var bytes) && TryGetDecimal(bytes!, 0, out value);
        }

        bool TryGetDecimalTriple(int id, out decimal a, out decimal b, out decimal c)
        {
            // The outputs are zeroed first because the && chain stops at the first failing
            // rational, leaving the later outputs unset by it.
            a = b = c = decimal.Zero;
            return TryGetBytes(id, DecimalsType, 24, out var bytes) &&
                   TryGetDecimal(bytes!, 00, out a) &&
                   TryGetDecimal(bytes!, 08, out b) &&
                   TryGetDecimal(bytes!, 16, out c);
        }

        /// <summary>
        /// The last byte is always dropped, so a one-byte value gives an empty string, not null.
        /// </summary>
        string? GetString(int id)
        {
            // 0x2 is the same code as StringType.
            if(!TryGetBytes(id, 0x2, out var value) || value.Length == 0)
                return null;

            // We do not want to have eventually added null terminating characters in the string:
            return Encoding.ASCII.GetString(value, 0, value.Length - 1);
        }

        decimal? GetLatitude()
        {
            // The reference must be exactly N or S; a missing or other value yields null before
            // the coordinates are read.
            var refId = GetString(GpsLatitudeRefId);
            var isValid = refId == "N" || refId == "S";
            if(!isValid)
                return null;

            var success = TryGetDecimalTriple(GpsLatitudeId, out var degrees, out var minutes, out var seconds);
            if(!success)
                return null;

            // Degrees, minutes and seconds combine into decimal degrees, e.g. 48, 30 and 36 give
            // 48 + 0.5 + 0.01 = 48.51, and with S the result is -48.51.
            var latitude = degrees + minutes / 60 + seconds / 3600;
            // Sums above 90 are rejected, and since the parts come from unsigned numbers the sum
            // is never negative before the sign is applied.
            if(latitude > 90)
                return null;

            if(refId == "S")
                latitude *= decimal.MinusOne;

            return latitude;
        }

        decimal? GetLongitude()
        {
            // Same flow as GetLatitude with E or W as the reference, W giving a negative result
            // and 180 as the upper limit.
            var refId = GetString(GpsLongitudeRefId);
            var isValid = refId == "E" || refId == "W";
            if(!isValid)
                return null;

            var success = TryGetDecimalTriple(GpsLongitudeId, out var degrees, out var minutes, out var seconds);
            if(!success)
                return null;

            var longitude = degrees + minutes / 60 + seconds / 3600;
            if(longitude > 180)
                return null;

            if (refId == "W")
                longitude *= decimal.MinusOne;

            return longitude;
        }

        decimal? GetAltitude()
        {
            {
                // The reference must be a single byte of 0 or 1; 1 negates the altitude, so a
                // stored 120/1 with reference 1 gives -120.
                var success = TryGetByte(GpsAltitudeRefId, out var reference);
                if(!success || reference > 1)
                    return null;

                // The altitude must be one rational of exactly 8 bytes with a nonzero denominator.
                success = TryGetDecimal(GpsAltitudeId, out var altitude);
                if(!success)
                    return null;

                if(reference == 1)
                    altitude *= decimal.MinusOne;

                return altitude;
            }
        }

        #endregion

        #endregion
    }
}
