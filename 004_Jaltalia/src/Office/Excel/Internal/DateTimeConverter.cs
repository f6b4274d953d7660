using System;
using System.Globalization;
using Jaltalia.Runtime.InteropServices;

namespace Jaltalia.Office.Excel.Internal
{
	internal sealed partial class DateTimeConverter : IExcelConverter<DateTime?>
	{
		/// <summary>
		/// Span between DateTime.MinValue and the earliest COM date.
		/// </summary>
		internal static TimeSpan ExcelMinDateOffset { get; } = ComConvert.MinDateTime - DateTime.MinValue;

		internal static IExcelConverter<DateTime?> Instance { get; } = new DateTimeConverter();

		string? IExcelConverter<DateTime?>.ToString(DateTime? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			// Writes the OLE Automation serial number, for example 1900-01-01 as 2.
			return value.Value.ToOADate().ToString(CultureInfo.InvariantCulture);
		}

		bool IExcelConverter<DateTime?>.IsValid(string? value)
		{
			DateTime value2;
			return TryConvertToValue(value, out value2);
		}
	}
}
