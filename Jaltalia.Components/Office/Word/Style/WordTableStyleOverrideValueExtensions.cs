/*
 * Maps WordTableStyleOverrideValue onto Open XML TableStyleOverrideValues by matching names
 * without regard to case, with WholeTable as the fallback.
 */
namespace Jaltalia.Office.Word.Style;

using System;
using DocumentFormat.OpenXml.Wordprocessing;

public static class WordTableStyleOverrideValueExtensions
{
    internal static TableStyleOverrideValues GetWordProcessingValue(this WordTableStyleOverrideValue value)
    {
        // ToString gives the member name, so each value maps only where both enums use the same
        // name; any name that fails to parse becomes WholeTable.
        return Enum.TryParse(value.ToString(), true, out TableStyleOverrideValues pValue) ? pValue : TableStyleOverrideValues.WholeTable;
    }
}
