/*
 * Converts between nullable truth values and the text a spreadsheet cell stores, with no value
 * written as null and read from null or empty text.
 */
namespace Jaltalia.Office.Excel.Internal
{
	/// <summary>
	/// Writes 1 or 0, but also accepts N and J as input text.
	/// </summary>
	internal sealed class BooleanConverter : IExcelConverter<bool?>
	{
		private const string excelFalse = "0";

		private const string excelTrue = "1";

		private const string fallbackFalse = "N";

		private const string fallbackTrue = "J";

		internal static IExcelConverter<bool?> Instance { get; } = new BooleanConverter();

		bool? IExcelConverter<bool?>.ToValue(string value)
		{
			// Matching is exact and case-sensitive, so lower-case n or j, or text such as TRUE,
			// ends in the FormatException below.
			switch (value)
			{
				case null:
				case "":
					return null;
				case excelFalse:
				case fallbackFalse:
					return false;
				case excelTrue:
				case fallbackTrue:
					return true;
				default:
					throw new FormatException(value);
			}
		}

		string? IExcelConverter<bool?>.ToString(bool? value)
		{
			if (!value.HasValue)
			{
				return null;
			}
			if (!value.Value)
			{
				return "0";
			}
			return "1";
		}

		bool IExcelConverter<bool?>.IsValid(string value)
		{
			// Null and empty text fail here even though ToValue maps them to null.
			if (value != "0" && value != "1" && value != "N" && value != "J")
			{
				return false;
			}
			return true;
		}
	}
}
