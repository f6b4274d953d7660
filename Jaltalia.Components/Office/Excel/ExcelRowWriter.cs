/*
 * Builds one row of a sheet being written. The constructor creates an OpenXml Row with a 1-based
 * RowIndex and inserts it into SheetData just before the following row writer's Row, or at the end
 * when there is none, which keeps the rows ordered. Cell writers are created on first access by
 * column index and cached, and each new one extends the sheet's range. Height falls back to the
 * sheet's default row height until a height is set.
 */
using System.Collections.Generic;
using Jaltalia.Office.Excel.Internal;
using DI = DocumentFormat.OpenXml;
using DS = DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Schreibt Tabellenzeilen einer Arbeitsblatt-Datei im OpenXml-Format.
    /// </summary>
    public sealed class ExcelRowWriter
    {
        private readonly Dictionary<int, ExcelCellWriter> cells = new Dictionary<int, ExcelCellWriter>();

        internal ICollection<ExcelCellWriter> Cells
        {
            get => cells.Values;
        }

        internal ExcelSheetWriter Sheet { get; }

        internal ExcelRowWriter(ExcelSheetWriter sheet, int rowIndex, ExcelRowWriter? nextRow)
        {
            Sheet = sheet;
            // OpenXml row indices are 1-based: rowIndex 0 becomes RowIndex 1.
            Row = new DS.Row { RowIndex = (uint)rowIndex + 1 };
            RowIndex = rowIndex;
            sheet.SheetData.InsertBefore(Row, nextRow?.Row);
        }

        internal DS.Row Row { get; }

        internal int RowIndex { get; }

        /// <summary>
        /// Schreibt in eine Zellen einer Tabellenzeile eines Arbeitsblatts im OpenXml-Format.
        /// </summary>
        public ExcelCellWriter this[int columnIndex]
        {
            get {
                if (!cells.TryGetValue(columnIndex, out var cell)) {
                    cells.Add(columnIndex, cell = new ExcelCellWriter(this, columnIndex));
                    // Runs only when the cell is first created, so repeated access to a column
                    // doesn't touch the sheet range again.
                    Sheet.EnsureRange(null, columnIndex);
                }

                return cell;
            }
        }

        /// <summary>
        /// Ruft die Zeilenhöhe ab oder legt sie fest.
        /// </summary>
        public double Height
        {
            // A row without its own height reports the sheet's DefaultRowHeight. Setting a height
            // also sets CustomHeight, so the explicit value takes effect.
            get => (double)(Row.Height ?? Sheet.Worksheet.SheetFormatProperties!.DefaultRowHeight!);
            set {
                Row.Height = value;
                Row.CustomHeight = true;
            }
        }

        internal void RemoveColumns(ExcelColumnNumberHelper columnsToRemove)
        {
            ExcelColumnMover.RemoveColumns(cells, columnsToRemove);
        }
    }
}
