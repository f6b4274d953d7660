using System;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal
{
	/// <summary>
	/// Holds the callbacks and culture used to turn cell contents into display text; all three must
	/// be non-null.
	/// </summary>
	internal sealed class DisplayTextHelper
	{
		private readonly Func<string?, string?> getSharedString;

		private readonly Func<UInt32Value?, IExcelNumberFormatter?> getNumberFormatterByStyleIndex;

		private readonly CultureInfo culture;

		internal DisplayTextHelper(Func<string?, string?> getSharedString, Func<UInt32Value?, IExcelNumberFormatter?> getNumberFormatterByStyleIndex, CultureInfo culture)
		{
			this.getSharedString = getSharedString ?? throw new ArgumentNullException("getSharedString");
			this.getNumberFormatterByStyleIndex = getNumberFormatterByStyleIndex ?? throw new ArgumentNullException("getNumberFormatterByStyleIndex");
			this.culture = culture ?? throw new ArgumentNullException("culture");
		}

		/// <summary>
		/// The text Excel shows for the cell: shared strings and text as they are, truth values as
		/// TRUE or FALSE, numbers and dates through the number format of the cell's style.
		/// </summary>
		internal string GetDisplayText(Cell? cell)
		{
			var text = cell?.CellValue?.Text;
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			switch (cell!.DataType?.Value)
			{
				case CellValues.SharedString:
					return getSharedString(text) ?? string.Empty;
				case CellValues.String:
				case CellValues.InlineString:
				case CellValues.Error:
					return text!;
				case CellValues.Boolean:
					return text == "1" ? "TRUE" : "FALSE";
				default:
					return (getNumberFormatterByStyleIndex(cell.StyleIndex) ?? DefaultNumberFormatters.GeneralFormatter).Format(text!, culture);
			}
		}
	}
}
