/*
 * Converts between nullable decimals and invariant-culture cell text, reading null or empty text
 * as no value and writing numbers rounded to ten places.
 */
using System;
using System.Globalization;

namespace Jaltalia.Office.Excel.Internal
{
	internal sealed class DecimalConverter : IExcelConverter<decimal?>
	{
		/// <summary>
		/// Accepts whitespace, signs on either side, thousands separators and exponents in
		/// invariant culture.
		/// </summary>
		private const NumberStyles style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

		internal static IExcelConverter<decimal?> Instance { get; } = new DecimalConverter();

		decimal? IExcelConverter<decimal?>.ToValue(string value)
		{
			// Only null or empty text yields null; whitespace-only text, text the style rejects or
			// a value outside the decimal range makes decimal.Parse throw.
			return string.IsNullOrEmpty(value) ? null : decimal.Parse(value, style, CultureInfo.InvariantCulture);
		}

		string? IExcelConverter<decimal?>.ToString(decimal? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			// Rounds to 10 decimals, half away from zero: 0.00000000005 becomes 0.0000000001.
			return Math.Round(value.Value, 10, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
		}

		bool IExcelConverter<decimal?>.IsValid(string value)
		{
			decimal result;
			// These flags repeat the style constant, so validation accepts exactly what ToValue
			// parses, except that null or empty text is invalid here while ToValue turns it into
			// null.
			return decimal.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result);
		}
	}
}
