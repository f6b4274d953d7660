namespace Jaltalia.Office.Excel.Internal
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// Collection containing <see cref="ExcelColumnWriter"/> instances.
    /// </summary>
    [SuppressMessage("Naming", "CA1711:Identifiers should not have incorrect suffix")]
    public sealed class ExcelColumnWriterCollection
    {
        private readonly Dictionary<int, ExcelColumnWriter> columns = new Dictionary<int, ExcelColumnWriter>();
        private readonly ExcelSheetWriter sheet;

        /// <summary>
        /// Gets the <see cref="ExcelColumnWriter"/> with the specified index, creating one if needed.
        /// </summary>
        /// <param name="columnIndex">The index of the column to retrieve, starting counting from 1.</param>
        /// <returns>The <see cref="ExcelColumnWriter"/> associated with the specified index.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="columnIndex"/> is out of boundaries.</exception>
        public ExcelColumnWriter this[int columnIndex]
        {
            get
            {
                // A writer is created on first access, so reading a column index always adds that
                // column to the sheet.
                if (!this.columns.TryGetValue(columnIndex, out ExcelColumnWriter result))
                {
                    result = new ExcelColumnWriter(this.sheet, columnIndex);
                    this.columns.Add(columnIndex, result);
                    // The new column element is appended in order of first access, not in column
                    // index order.
                    this.Columns.Append(result.Column);
                }

                return result;
            }
        }

        internal ExcelColumnWriterCollection(ExcelSheetWriter sheet)
        {
            this.sheet = sheet;
        }

        internal Columns Columns { get; } = new Columns();

        internal bool TryGetColumnWriter(int columnIndex, [MaybeNullWhen(false), NotNullWhen(true)] out ExcelColumnWriter result)
        {
            // The null check also covers entries that the column mover may leave without a writer.
            return this.columns.TryGetValue(columnIndex, out result) && result != null;
        }

        /// <summary>
        /// Keys in the dictionary are shifted or removed by the mover, and the caller must keep the
        /// Columns element consistent.
        /// </summary>
        internal void RemoveColumns(ExcelColumnNumberHelper columnsToRemove)
        {
            ExcelColumnMover.RemoveColumns(this.columns, columnsToRemove);
        }
    }
}
