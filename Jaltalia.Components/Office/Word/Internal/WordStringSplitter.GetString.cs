/*
 * Builds a run's string from the Text values of its Text children, passing a newline separator to
 * ToString.
 */
namespace Jaltalia.Office.Word.Internal;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

internal static partial class WordStringSplitter
{
    internal static string GetString(this Run runValue)
    {
        return runValue.Elements<Text>().ToString(e => e.Text, "\n");
    }
}
