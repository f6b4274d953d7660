using System.Data;
using Jaltalia.Office.Excel;

namespace Jaltalia.Internal;

internal sealed partial class DataColumnWrapper<TProperty>
{
    public void Write(string[] row, DataRow entity)
    {
        var text = columnIndex < row.Length ? row[columnIndex] : null;
        if (ReviseStringValue != null)
            text = ReviseStringValue(text);

        if (!string.IsNullOrEmpty(text))
            entity[column] = System.Convert.ChangeType(text, column.DataType, System.Globalization.CultureInfo.CurrentCulture);
    }

    public void Write(DataRow entity, ExcelRowWriter row)
    {
        var cell = row[columnIndex];
        if (entity.IsNull(column))
            cell.SetValue<object?>(null);
        else
            cell.SetValue(entity.Field<TProperty>(column));

        cellStyle ??= ExportHelper.CreateCellStyle(row, Format, NumberFormatString);
        if (cellStyle != ExcelCellStyle.Empty)
            cell.Style = cellStyle;
    }
}
