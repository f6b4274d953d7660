/*
 * Converts between System.Drawing colors and the bare hex strings Open XML color attributes hold,
 * stripping or adding the '#' of ColorTranslator's HTML format.
 */
namespace Jaltalia.Office.Word.Internal;

using System.Drawing;

internal static class WordColorConverter
{
    internal static string CreateRRBBGGColorString(Color color)
    {
        // Rebuilding with FromArgb drops any known-color name, so ToHtml gives hex rather than a
        // name, e.g. Color.Red becomes "FF0000"; alpha is lost.
        return ColorTranslator.ToHtml(Color.FromArgb(color.A, color.R, color.G,
                color.B)).TrimStart(new[] { '#' });
    }

    internal static Color CreateARGBColor(DocumentFormat.OpenXml.Wordprocessing.Color color)
    {
        return ColorTranslator.FromHtml($"#{(string)color.Val}");
    }

    internal static Color CreateARGBColorFromString(string color)
    {
        return ColorTranslator.FromHtml($"#{color}");
    }
}
