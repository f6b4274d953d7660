/*
 * Converts between cell text and nullable DateTime, writing dates as OLE Automation serial numbers
 * in invariant culture and reading either such a number or date text.
 */
using System;
using System.Globalization;
using Jaltalia.Runtime.InteropServices;

namespace Jaltalia.Office.Excel.Internal
{
	internal sealed partial class DateTimeConverter : IExcelConverter<DateTime?>
	{
		internal static TimeSpan ExcelMinDateOffset { get; } = ComConvert.MinDateTime - DateTime.MinValue;

		internal static IExcelConverter<DateTime?> Instance { get; } = new DateTimeConverter();

		DateTime? IExcelConverter<DateTime?>.ToValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			if (!TryConvertToValue(value, out var result))
			{
				// Bad text raises a FormatException whose message is the text itself.
				throw new FormatException(value);
			}
			return result;
		}

		/// <summary>
		/// Accepts the OLE Automation serial number that Excel stores, or a date text in invariant culture.
		/// </summary>
		internal static bool TryConvertToValue(string? value, out DateTime result)
		{
			// The bounds keep FromOADate inside the range it accepts; a number outside them goes
			// on to DateTime.TryParse. 45000.5, for example, becomes noon on its day.
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial) && serial > -657435.0 && serial < 2958466.0)
			{
				result = DateTime.FromOADate(serial);
				return true;
			}
			return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
		}

		string? IExcelConverter<DateTime?>.ToString(DateTime? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			// Matches what TryConvertToValue reads back, so a time of 06:00 is written with a
			// fraction of .25.
			return value.Value.ToOADate().ToString(CultureInfo.InvariantCulture);
		}

		bool IExcelConverter<DateTime?>.IsValid(string? value)
		{
			DateTime value2;
			return TryConvertToValue(value, out value2);
		}
	}
}
