/*
 * Parses cell text as a double and renders it with general-style formatting, trimmed of spaces.
 */
namespace Jaltalia.Office.Excel.Internal
{
    using System;

    internal sealed class ExcelGeneralNumberFormatter : IExcelNumberFormatter
    {
        public string Format(string text, IFormatProvider provider)
        {
            double value = ExcelConvert.GetValue<double>(text);

            // For example, 123456789012 exceeds the limit, so G6 gives 1.23457E+11.
            string formatString = Math.Abs(value) < 99999999999.5 ? "G11" : "G6";

            return value.ToString(formatString, provider).Trim();
        }
    }
}
