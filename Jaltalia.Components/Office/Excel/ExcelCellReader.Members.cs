namespace Jaltalia.Office.Excel;

public sealed partial class ExcelCellReader
{
    /// <summary>
    /// A cell that is missing from the row or holds no value.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Cell?.CellValue?.Text);
}
