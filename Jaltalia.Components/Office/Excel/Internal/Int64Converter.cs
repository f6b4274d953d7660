/*
 * Converts nullable 64-bit integers to and from invariant culture text, with null and empty text
 * both mapping to null.
 */
using System.Globalization;

namespace Jaltalia.Office.Excel.Internal
{
    internal sealed partial class Int64Converter : IExcelConverter<long?>
    {
        internal static IExcelConverter<long?> Instance { get; } = new Int64Converter();

        long? IExcelConverter<long?>.ToValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        string IExcelConverter<long?>.ToString(long? value)
        {
            if (value == null)
                return null;
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        bool IExcelConverter<long?>.IsValid(string value)
        {
            // NumberStyles.Integer allows a sign and surrounding whitespace. Text that is empty,
            // fractional or beyond the range of long is invalid here.
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }
    }
}
