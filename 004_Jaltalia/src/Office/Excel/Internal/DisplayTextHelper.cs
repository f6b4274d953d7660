using System;
using System.Globalization;
using DocumentFormat.OpenXml;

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
	}
}
