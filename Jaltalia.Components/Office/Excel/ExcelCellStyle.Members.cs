using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = System.Drawing.Color;

namespace Jaltalia.Office.Excel;

public sealed partial class ExcelCellStyle
{
    /// <summary>
    /// A style that refers to the cell format with the given index in the style sheet.
    /// </summary>
    internal ExcelCellStyle(uint cellStyleIndex)
    {
        CellStyleIndex = cellStyleIndex;
    }

    /// <summary>
    /// An OpenXml colour element (ARGB) for the colour.
    /// </summary>
    private static TColor CreateColor<TColor>(Color color)
        where TColor : ColorType, new()
        => new TColor { Rgb = HexBinaryValue.FromString($"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}") };
}
