/*
 * Holds either a built-in ExcelNumberFormat or a custom number format string for a property; each
 * constructor sets only one and leaves the other at its default, null for the string.
 */
using System;

namespace Jaltalia.Office.Excel
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ExportColumnFormatAttribute : Attribute
	{
		public ExcelNumberFormat Format { get; }

		public string? NumberFormatString { get; }

		public ExportColumnFormatAttribute(ExcelNumberFormat format)
		{
			Format = format;
		}

		public ExportColumnFormatAttribute(string numberFormatString)
		{
			NumberFormatString = numberFormatString;
		}
	}
}
