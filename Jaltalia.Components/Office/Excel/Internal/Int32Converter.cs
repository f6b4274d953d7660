/*
 * Converts nullable integers to and from invariant culture text. Null or empty text reads as null,
 * and a null value writes as null.
 */
using System.Globalization;

namespace Jaltalia.Office.Excel.Internal
{
    internal sealed partial class Int32Converter : IExcelConverter<int?>
    {
        internal static IExcelConverter<int?> Instance { get; } = new Int32Converter();

        int? IExcelConverter<int?>.ToValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        string IExcelConverter<int?>.ToString(int? value)
        {
            if (value == null)
                return null;
            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        bool IExcelConverter<int?>.IsValid(string value)
        {
            // IsValid is stricter than ToValue: empty text fails TryParse here, even though
            // ToValue maps it to null. Text like "1.5" fails both ways.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }
    }
}
