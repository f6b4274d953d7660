/*
 * Gives a System.Drawing font that matches a cell's style, for measuring or drawing cell text. A
 * style index selects a CellFormat in the stylesheet, its FontId selects a Font definition, and
 * that definition's name, size and flags build the drawing font. Calibri 11 fills in for anything
 * missing. Results are cached per ExcelCellStyle, and the cache owns the fonts it hands out:
 * Dispose disposes every cached font, so callers should not dispose them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DocumentFormat.OpenXml.Spreadsheet;
using Font = System.Drawing.Font;

namespace Jaltalia.Office.Excel.Internal
{
    public sealed class FontCache : IDisposable
    {
        private const string defaultFontName = "Calibri";
        private const float defaultFontSize = 11;

        private readonly Stylesheet stylesheet;
        /// <summary>
        /// Created on first use, and only when some style lacks a format or font.
        /// </summary>
        private Font defaultFont;
        private readonly Dictionary<ExcelCellStyle, Font> cache = new Dictionary<ExcelCellStyle, Font>();

        public FontCache(ExcelStyleSheet stylesheet)
        {
            if (stylesheet == null)
                throw new ArgumentNullException(nameof(stylesheet));

            this.stylesheet = stylesheet.StyleSheet;
        }

        private Font DefaultFont
            => defaultFont ?? (defaultFont = new Font(defaultFontName, defaultFontSize));

        public void Dispose()
        {
            foreach (var font in cache.Values)
                font.Dispose();

            cache.Clear();
        }

        public Font GetFont(ExcelCellStyle cellStyle)
        {
            if (cellStyle == null)
                throw new ArgumentNullException(nameof(cellStyle));

            // A style seen before returns its cached font; the key matching follows
            // ExcelCellStyle's own equality.
            if (!cache.TryGetValue(cellStyle, out Font font))
                cache[cellStyle] = font = CreateFont(cellStyle);

            return font;
        }

        private Font CreateFont(ExcelCellStyle cellStyle)
        {
            if (cellStyle.CellStyleIndex == null)
                return DefaultFont;

            // CellStyleIndex is a position in the CellFormats children, and FontId is a position
            // in the Fonts children; an index out of range throws.
            var cellFormat = (CellFormat)stylesheet.CellFormats.ChildElements[(int)cellStyle.CellStyleIndex.Value];
            if (cellFormat.FontId == null)
                return DefaultFont;

            var fontStyle = (DocumentFormat.OpenXml.Spreadsheet.Font)stylesheet.Fonts.ChildElements[(int)cellFormat.FontId.Value];

            // Name and size fall back separately, so a font that defines only a size of 14 becomes
            // Calibri 14.
            var fontName = fontStyle.FontName == null ? defaultFontName : fontStyle.FontName.Val.Value;
            var fontSize = fontStyle.FontSize == null ? defaultFontSize : (float)fontStyle.FontSize.Val.Value;
            var style = FontStyle.Regular;
            // Each flag is set by the element's presence alone. A font with Bold and Underline
            // elements gives Bold | Underline.
            if (fontStyle.Bold != null)
                style |= FontStyle.Bold;
            if (fontStyle.Italic != null)
                style |= FontStyle.Italic;
            if (fontStyle.Underline != null)
                style |= FontStyle.Underline;

            return new Font(fontName, fontSize, style);
        }
    }
}
