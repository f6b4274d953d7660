/*
 * Turns an Excel number format code into a .NET format string in the constructor, then formats
 * cell text with it. A format is a date when the caller says so, or when IsDateFormat finds a date
 * letter before any digit placeholder. Date formats also lose everything from the first unquoted
 * semicolon on. Format then parses the text as a DateTime or as a number.
 */
namespace Jaltalia.Office.Excel.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed partial class ExcelNumberFormatter : IExcelNumberFormatter
    {
        public ExcelNumberFormatter(string formatString, bool? isDate = null)
        {
            formatString = RemoveUnsupportedFormatFragments(formatString);

            this.isDate = isDate ?? IsDateFormat(formatString);
            if (this.isDate)
            {
                formatString = CorrectMonthsInFormat(formatString);
                formatString = CutNegativeFormats(formatString);
            }

            this.formatString = formatString;
            this.isText = formatString == "@";
        }

        /// <summary>
        /// Quoted literals are matched first and put back unchanged, so only a semicolon outside
        /// quotes starts the captured tail. For example, dd/mm/yyyy;[Red]dd becomes dd/mm/yyyy.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex semicolonRegex = new System.Text.RegularExpressions.Regex(
            "\".*?\"|(?'semicolon';.*)", System.Text.RegularExpressions.RegexOptions.Compiled);

        private static readonly System.Text.RegularExpressions.Regex squareBracketsRegex = new System.Text.RegularExpressions.Regex(
            "\".*?\"|(?'bracket'\\[[^\\]]*?])", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Captures the single character after "[$" in a currency bracket; for example, [$€-xyz]
        /// yields €.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex currencyBracketsRegex = new System.Text.RegularExpressions.Regex(
            "\\[\\$(?'CurrencySymbol'.)-.+?\\]", System.Text.RegularExpressions.RegexOptions.Compiled);

        private static readonly IEnumerable<char> numberFormatChars = new char[] { '#', '0' };
        private static readonly IEnumerable<char> dateFormatChars = new char[] { 'd', 'm', 'y', 'h', 's' };
        private static readonly IEnumerable<string> unsupportedFormatFragments = new string[] { "_-* ", "_-", "* ", "??", "_€", "_$", "General" };

        private readonly string formatString;
        private readonly bool isDate;
        private readonly bool isText;

        /// <summary>
        /// Quoted text is returned unchanged. A bracketed section becomes its currency symbol, or
        /// is removed entirely when it is not a currency bracket, as with [Red].
        /// </summary>
        private static string EvaluateRemoveUnsupportedFormatFragmentsMatch(
            System.Text.RegularExpressions.Match match)
        {
            if (!match.Groups["bracket"].Success)
            {
                return match.Value;
            }

            return TryExtractCurrencySymbol(match);
        }

        private static string TryExtractCurrencySymbol(
            System.Text.RegularExpressions.Match match)
        {
            var currencyMatch = currencyBracketsRegex.Match(match.Value);
            if (!currencyMatch.Success)
            {
                return string.Empty;
            }

            return currencyMatch.Groups["CurrencySymbol"].Value;
        }

        private static string CutNegativeFormats(string value)
        {
            return semicolonRegex.Replace(
                value,
                m => m.Groups["semicolon"].Success ? string.Empty : m.Value);
        }

        /// <summary>
        /// The first character that is either a digit placeholder or a date letter decides the
        /// result: #,##0 is a number and dd.mm.yyyy is a date. The test is case-sensitive, and an
        /// empty format is not a date.
        /// </summary>
        private static bool IsDateFormat(string value)
        {
            foreach (char c in value)
            {
                if (numberFormatChars.Contains(c))
                {
                    return false;
                }

                if (dateFormatChars.Contains(c))
                {
                    return true;
                }
            }

            return false;
        }

        public string Format(string text, IFormatProvider provider)
        {
            if (this.isDate)
            {
                var value = ExcelConvert.GetValue<DateTime>(text);
                return value.ToString(this.formatString, provider).Trim();
            }

            // The value is converted to decimal before formatting; the explicit cast throws
            // OverflowException for NaN, infinities and values beyond the decimal range.
            var number = (decimal)ExcelConvert.GetValue<double>(text);
            if (this.isText)
            {
                return number.ToString(provider).Trim();
            }

            return number.ToString(this.formatString, provider).Trim();
        }
    }
}
