namespace Jaltalia.Office.Excel.Internal
{
    using System;

    /// <summary>
    /// Input must be US-formatted; the provider affects only the output, so do not pass already
    /// localized text.
    /// </summary>
    internal interface IExcelNumberFormatter
    {
        /// <summary>
        /// Formats the given text as number according to <paramref name="provider"/>.
        /// </summary>
        /// <param name="text">The original (US)-formatted text of a number to be formatted.</param>
        /// <param name="provider">The target culture to use for formatting the number.</param>
        string Format(string text, IFormatProvider provider);
    }
}
