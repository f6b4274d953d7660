/*
 * Converts between WordVerticalAlignment and the OpenXML table vertical alignment by matching enum
 * member names through ToString and TryParse.
 */
using System;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Jaltalia.Office.Word
{
    public static class WordVerticalAlignmentExtensions
    {
        internal static TableVerticalAlignmentValues GetWordProcessingValue(this WordVerticalAlignment alignment)
        {
            if (!Enum.TryParse(alignment.ToString(), out TableVerticalAlignmentValues value))
                return default;

            return value;
        }

        internal static WordVerticalAlignment GetWordVerticalAlignmentValue(TableVerticalAlignmentValues alignment)
        {
            // A name with no match falls back to Top here, while the other direction falls back to
            // the enum default.
            if (!Enum.TryParse(alignment.ToString(), out WordVerticalAlignment value))
                return WordVerticalAlignment.Top;

            return value;
        }
    }
}
