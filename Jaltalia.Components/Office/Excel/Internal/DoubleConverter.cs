/*
 * Converts between cell text and nullable double in invariant culture, so 1.5 is written and read
 * with a dot whatever the current culture.
 */
using System.Globalization;

namespace Jaltalia.Office.Excel.Internal
{
	internal sealed class DoubleConverter : IExcelConverter<double?>
	{
		private const NumberStyles style = NumberStyles.Float;

		internal static IExcelConverter<double?> Instance { get; } = new DoubleConverter();

		double? IExcelConverter<double?>.ToValue(string value)
		{
			// Null or empty text gives null; other text that does not parse makes double.Parse
			// throw.
			return string.IsNullOrEmpty(value) ? null : double.Parse(value, style, CultureInfo.InvariantCulture);
		}

		string? IExcelConverter<double?>.ToString(double? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			return value.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// False for null or empty text, even though ToValue maps such text to null.
		/// </summary>
		bool IExcelConverter<double?>.IsValid(string value)
		{
			double result;
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}
	}
}
