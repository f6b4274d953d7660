/*
 * Wraps one Open XML spreadsheet cell and exposes its reference, style index, formula and display
 * text. StringValue reads the cell's raw value; for shared-string cells it resolves that value
 * through the row's sheet file reader. The typed accessors pass StringValue to ExcelConvert for
 * conversion and validation. Empty has neither row nor cell.
 */
namespace Jaltalia.Office.Excel;

using System.Globalization;
using DocumentFormat.OpenXml.Spreadsheet;

public sealed partial class ExcelCellReader
{
    internal static ExcelCellReader Empty { get; } = new ExcelCellReader(null, null);

    internal ExcelCellReader(ExcelRowReader rowReader, Cell cell)
    {
        RowReader = rowReader;
        Cell = cell;
    }

    internal Cell Cell { get; }

    public ExcelRowReader RowReader { get; }

    public string CellReference => Cell?.CellReference;

    public int? CellStyleIndex => (int?)Cell?.StyleIndex?.Value;

    public bool HasValue => !IsEmpty;

    /// <summary>
    /// The position of this reader within its row's Cells collection, found with IndexOf on this
    /// instance.
    /// </summary>
    internal int Index => RowReader.Cells.IndexOf(this);

    internal string StringValue
    {
        get
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            var v = Cell.CellValue.Text;

            // DataType falls back to String when the cell has no type, so only cells explicitly
            // typed as shared string take the lookup, with their raw text passed as the key.
            if (DataType is CellValues.SharedString)
            {
                v = RowReader.SheetReader.FileReader.GetSharedString(v);
            }

            return v;
        }
    }

    public string Formula => Cell?.CellFormula?.InnerXml ?? string.Empty;

    /// <summary>
    /// A null RowReader, as on Empty, yields an empty string instead of a display text.
    /// </summary>
    public string GetDisplayText(CultureInfo culture) => RowReader?.SheetReader.FileReader.GetDisplayTextHelper(culture).GetDisplayText(Cell) ?? string.Empty;

    public TValue GetValue<TValue>() => ExcelConvert.GetValue<TValue>(StringValue);

    public TValue GetCaseInsensitiveEnumValue<TValue>() => ExcelConvert.GetCaseInvariantEnumValue<TValue>(StringValue);

    public bool IsValid<TValue>() => ExcelConvert.IsValid<TValue>(StringValue);

    private CellValues DataType => Cell?.DataType?.Value ?? CellValues.String;

    public override string ToString() => StringValue;
}
