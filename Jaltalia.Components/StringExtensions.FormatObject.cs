/*
 * Fills the format string from the source object by passing both to HaackFormatter.Format.
 */
using Jaltalia.Internal;

namespace Jaltalia
{
    public static partial class StringExtensions
    {
        public static string FormatObject(this string format, object source)
        {
            return HaackFormatter.Format(format, source);
        }
    }
}
