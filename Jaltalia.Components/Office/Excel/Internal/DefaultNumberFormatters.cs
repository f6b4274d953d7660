/*
 * Supplies the formatters for built-in number format ids, which
 * ExcelStyleSheet.GetNumberFormatterByStyleIndex consults for ids below 100 and replaces with
 * GeneralFormatter when the lookup gives null. Several ids share one formatter instance: 3, 37 and
 * 38 use the integer pattern, and 4, 39 and 40 use the two-decimals pattern. The table is filled
 * once by the static initializer and is only read afterwards.
 */
using System.Collections.Generic;

namespace Jaltalia.Office.Excel.Internal
{
	/// <summary>
	/// Maps built-in number format ids to .NET formatters; ids not listed here yield null.
	/// </summary>
	internal static class DefaultNumberFormatters
	{
		/// <summary>
		/// Static initializers run in textual order, so this property and the two fields below must
		/// stay above numberFormatters; moved below it, they would still be null when the
		/// dictionary is built, leaving null entries for ids 0, 3, 4, 12, 13 and 37 to 40.
		/// </summary>
		internal static IExcelNumberFormatter GeneralFormatter { get; } = new ExcelGeneralNumberFormatter();

		private static readonly IExcelNumberFormatter integerFormatter = new ExcelNumberFormatter("#,##0", isDate: false);

		private static readonly IExcelNumberFormatter twoDecimalsFormatter = new ExcelNumberFormatter("#,##0.00", isDate: false);

		/// <summary>
		/// Date and time entries format with the date/time culture, numeric ones without it; ids 12
		/// and 13 fall back to general formatting.
		/// </summary>
		private static readonly Dictionary<int, IExcelNumberFormatter> numberFormatters = new Dictionary<int, IExcelNumberFormatter>
		{
			{
				0,
				GeneralFormatter
			},
			{
				1,
				new ExcelNumberFormatter("0", isDate: false)
			},
			{
				2,
				new ExcelNumberFormatter("0.00", isDate: false)
			},
			{ 3, integerFormatter },
			{ 4, twoDecimalsFormatter },
			{
				9,
				new ExcelNumberFormatter("0%", isDate: false)
			},
			{
				10,
				new ExcelNumberFormatter("0.00%", isDate: false)
			},
			{
				11,
				new ExcelNumberFormatter("0.00E+00", isDate: false)
			},
			{ 12, GeneralFormatter },
			{ 13, GeneralFormatter },
			{
				14,
				new ExcelNumberFormatter("d", isDate: true)
			},
			{
				15,
				new ExcelNumberFormatter("dd/ MMM yy", isDate: true)
			},
			{
				16,
				new ExcelNumberFormatter("dd/ MMM", isDate: true)
			},
			{
				17,
				new ExcelNumberFormatter("MMM yy", isDate: true)
			},
			{
				18,
				new ExcelNumberFormatter("H:mm", isDate: true)
			},
			{
				19,
				new ExcelNumberFormatter("H:mm:ss", isDate: true)
			},
			{
				20,
				new ExcelNumberFormatter("HH:mm", isDate: true)
			},
			{
				21,
				new ExcelNumberFormatter("HH:mm:ss", isDate: true)
			},
			{
				22,
				new ExcelNumberFormatter("g", isDate: true)
			},
			{ 37, integerFormatter },
			{ 38, integerFormatter },
			{ 39, twoDecimalsFormatter },
			{ 40, twoDecimalsFormatter },
			{
				44,
				new ExcelNumberFormatter("C2", isDate: false)
			},
			{
				45,
				new ExcelNumberFormatter("mm:ss", isDate: true)
			},
			{
				46,
				new ExcelNumberFormatter("H:mm:ss", isDate: true)
			},
			{
				47,
				new ExcelNumberFormatter("mm:ss,f", isDate: true)
			},
			{
				48,
				new ExcelNumberFormatter("##0.0E+0", isDate: false)
			},
			{
				49,
				new ExcelNumberFormatter("@", isDate: false)
			}
		};

		/// <summary>
		/// A missing id leaves value at null, for example id 5 or any id above 49, and that null is
		/// returned.
		/// </summary>
		internal static IExcelNumberFormatter? GetFormatter(int numberFormatId)
		{
			numberFormatters.TryGetValue(numberFormatId, out var value);
			return value;
		}
	}
}
