namespace Jaltalia.Office.Excel.Internal;

using System.Text;

internal sealed partial class ExcelNumberFormatter
{
    /// <summary>
    /// Drops what .NET formatting cannot show: padding and fill fragments, and bracket sections such as
    /// colours or locales, of which only a currency symbol is kept.
    /// </summary>
    private static string RemoveUnsupportedFormatFragments(string value)
    {
        value = squareBracketsRegex.Replace(value, EvaluateRemoveUnsupportedFormatFragmentsMatch);
        foreach (var fragment in unsupportedFormatFragments)
        {
            value = value.Replace(fragment, string.Empty);
        }

        return value;
    }

    /// <summary>
    /// Excel writes months and minutes both as "m"; an "m" right after hours or right before seconds
    /// stays minutes, every other (outside quotes) becomes the .NET month "M".
    /// </summary>
    private static string CorrectMonthsInFormat(string value)
    {
        var result = new StringBuilder(value);
        bool inQuotes = false;
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '"')
                inQuotes = !inQuotes;
            if (inQuotes || c != 'm')
                continue;

            int start = i;
            while (i + 1 < value.Length && value[i + 1] == 'm')
                i++;

            char previous = PreviousLetter(value, start);
            char next = NextLetter(value, i);
            if (previous is 'h' or 'H' || next is 's' or 'S')
                continue;

            for (int j = start; j <= i; j++)
                result[j] = 'M';
        }

        return result.ToString();
    }

    private static char PreviousLetter(string value, int index)
    {
        for (int i = index - 1; i >= 0; i--)
        {
            if (char.IsLetter(value[i]))
                return value[i];
        }

        return '\0';
    }

    private static char NextLetter(string value, int index)
    {
        for (int i = index + 1; i < value.Length; i++)
        {
            if (char.IsLetter(value[i]))
                return value[i];
        }

        return '\0';
    }
}
