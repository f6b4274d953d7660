namespace Jaltalia.Office.Excel
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines valid types for an Excel cell used as input or output of data,
    /// and defines the respective basic, unlocalized text format to be used
    /// for reading/writing data.
    /// </summary>
    /// <remarks>
    /// The format MUST have a text representation in its respective culture, i.e. US (EN) culture,
    /// and be valid according to <see cref="T:System.Globalization.CultureInfo"/>.
    /// </remarks>
    [SuppressMessage("Naming", "CA1720:Identifier contains type name")]
    public enum ExcelNumberFormat
    {
        // ## 0
        Default = 0,

        // 0
        IntegerWithoutSeparator = 1,

        // #,##0
        Integer = 3,

        // #,##0.00
        Decimal = 4,

        // 0%
        IntegerPercent = 9,

        // 0.00%
        DecimalPercent = 10,

        // YYYY-MM-DD
        Date = 14,

        // hh:mm:ss
        Time = 21,

        // YYYY-MM-DD hh:mm:ss
        DateTime = 22,

        // # ##0,00 €
        Currency = 44,

        // @
        Text = 49
    }
}
