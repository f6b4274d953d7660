using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Liesst die Inhalte einer Tabellenzeile einer Arbeitsblatt-Datei im OpenXml-Format.
    /// </summary>
    [DebuggerDisplay("Count = {ColumnCount}")]
    public sealed class ExcelRowReader
    {
        private readonly Row row;
        private ReadOnlyCollection<ExcelCellReader>? cells;

        internal ExcelRowReader(ExcelSheetReader sheetReader, Row row)
        {
            SheetReader = sheetReader;
            this.row = row;
        }

        /// <summary>
        /// Ruft den übergeordneten <see cref="ExcelSheetReader"/> ab.
        /// </summary>
        public ExcelSheetReader SheetReader { get; }

        /// <summary>
        /// Ruft die Anzahl der Spalten ab.
        /// </summary>
        private int ColumnCount => SheetReader.ColumnCount;

        /// <summary>
        /// Ruft den nullbasierenden Zeilenindex ab.
        /// </summary>
        public int Index => (int)(uint)row.RowIndex! - 1;

        /// <summary>
        /// Ruft die <see cref="ExcelCellReader"/>-Objekte ab.
        /// Die Liste ist nicht veränderbar. Die Liste enthält immer <see cref="ColumnCount"/> Elemente.
        /// </summary>
        public ReadOnlyCollection<ExcelCellReader> Cells
        {
            // Cells are built once per row on first access and cached; LazyInitializer keeps the
            // first result if races occur.
            get => LazyInitializer.EnsureInitialized(ref cells, CreateCells);
        }

        private ReadOnlyCollection<ExcelCellReader> CreateCells()
        {
            // The array length comes from the sheet dimension, so each row has the same number of
            // cells no matter how many the XML stores.
            var cells = new ExcelCellReader[ColumnCount];

            foreach (Cell cell in row.Elements<Cell>()) {
                // Cells are placed by their reference, not their position, because OpenXml leaves
                // empty cells out. A cell in column C lands at index 2.
                cells[ExcelConvert.GetColumnIndex(cell.CellReference!)] = new ExcelCellReader(this, cell);
            }
            for (int i = 0; i < cells.Length; i++) {
                if (cells[i] == null) {
                    // Gaps are filled with the shared Empty reader so callers never see null.
                    cells[i] = ExcelCellReader.Empty;
                }
            }

            return new ReadOnlyCollection<ExcelCellReader>(cells);
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob die Zeile keine Inhalte hat.
        /// </summary>
        public bool IsEmpty => Cells.All(cell => cell.IsEmpty);
    }
}
