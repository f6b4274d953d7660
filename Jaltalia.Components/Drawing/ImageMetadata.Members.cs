using System.Globalization;

namespace Jaltalia.Drawing;

public sealed partial class ImageMetadata
{
    private const string exifDateTimeFormat = "yyyy:MM:dd HH:mm:ss";

    /// <summary>
    /// An EXIF date/time text ("2021:06:30 14:05:00"); a missing or malformed value gives null.
    /// </summary>
    private DateTime? GetDateTime(int id)
        => DateTime.TryParseExact(GetString(id)?.Trim(), exifDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
            ? result
            : null;

    /// <summary>
    /// The GPS date stamp ("2021:06:30") plus the GPS time stamp (three rationals: hours, minutes,
    /// seconds), in UTC.
    /// </summary>
    private DateTime? GetGpsDateTime()
    {
        if (!DateTime.TryParseExact(GetString(GpsDatestampId)?.Trim(), "yyyy:MM:dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date))
            return null;

        if (!TryGetDecimalTriple(GpsTimestampId, out var hours, out var minutes, out var seconds))
            return date;

        return DateTime.SpecifyKind(date.Date.AddHours((double)hours).AddMinutes((double)minutes).AddSeconds((double)seconds), DateTimeKind.Utc);
    }
}
