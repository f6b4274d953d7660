/*
 * Reads one worksheet part by streaming it with OpenXmlReader instead of loading the whole part.
 * Every access to the dimension or the columns, and every row enumeration, opens a fresh reader on
 * the part found through the sheet's relationship id. Column and row counts come from the
 * dimension element and are cached once read; a row enumerator reads them on its way to the row
 * data if they are still missing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DI = DocumentFormat.OpenXml;
using DS = DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Liesst ein Arbeitsblatt einer Arbeitsmappe im OpenXml-Format.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public sealed class ExcelSheetReader
    {
        private readonly string id;
        private int columnCount;
        private int rowCount;
        /// <summary>
        /// Stays false when the part has no dimension element before sheetData. In that case both
        /// counts remain 0, and every ColumnCount or RowCount access scans the part again.
        /// </summary>
        private bool isDimensionRead;
        private IEnumerable<ExcelRowReader>? rows;

        internal ExcelSheetReader(ExcelFileReader fileReader, DS.Sheet sheet)
        {
            FileReader = fileReader;
            id = sheet.Id!;
            Name = sheet.Name!;
        }

        /// <summary>
        /// Ruft den übergeordneten <see cref="ExcelFileReader"/> ab.
        /// </summary>
        public ExcelFileReader FileReader { get; }

        /// <summary>
        /// Ruft den Namen des Arbeitsblatts ab.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Ruft ein <see cref="IEnumerable{T}"/>-Objekt mit den einzelnen <see cref="ExcelRowReader"/> ab.
        /// </summary>
        public IEnumerable<ExcelRowReader> Rows
        {
            // Only one enumerable instance is kept. It holds no position, so each foreach starts a
            // new pass with its own reader.
            get => LazyInitializer.EnsureInitialized(ref rows, () => new ExcelRowReaderEnumerable(this));
        }

        /// <summary>
        /// Ruft die Anzahl der Spalten des Arbeitsblatts ab.
        /// </summary>
        public int ColumnCount
        {
            get {
                NeedDimension();
                return columnCount;
            }
        }
        /// <summary>
        /// Ruft die Anzahl der Zeilen des Arbeitsblatts ab.
        /// </summary>
        public int RowCount
        {
            get {
                NeedDimension();
                return rowCount;
            }
        }

        private DI.OpenXmlReader CreateXmlReader()
        {
            return DI.OpenXmlReader.Create(
                FileReader.WorkbookPart!.GetPartById(id));
        }

        private void NeedDimension()
        {
            if (!isDimensionRead) {
                using (var xmlReader = CreateXmlReader()) {
                    ReadDimension(xmlReader);
                }
            }
        }

        /// <summary>
        /// Lazily yields the column definitions: it enters Worksheet, searches its children for
        /// Columns, then yields consecutive Column elements. It yields nothing when no Columns
        /// element exists, and the reader stays open until enumeration ends or is disposed.
        /// </summary>
        internal IEnumerable<DS.Column> GetColumns()
        {
            using (var xmlReader = CreateXmlReader()) {
                if (xmlReader.Read() && FindElement(xmlReader, typeof(DS.Worksheet))) {
                    if (xmlReader.Read() && FindElement(xmlReader, typeof(DS.Columns))) {
                        if (xmlReader.Read() && FindElement(xmlReader, typeof(DS.Column))) {
                            while (xmlReader.IsStartElement) {
                                yield return (DS.Column)xmlReader.LoadCurrentElement()!;
                                // Stops at the first element after a Column that is not another
                                // Column, such as an end element or a different sibling.
                                if (!(xmlReader.Read() && xmlReader.ElementType == typeof(DS.Column))) break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the current element first, then moves across siblings on the same level. It
        /// returns false once the siblings run out without a match.
        /// </summary>
        private static bool FindElement(DI.OpenXmlReader xmlReader, System.Type type)
        {
            while (xmlReader.ElementType != type) {
                if (!xmlReader.ReadNextSibling()) return false;
            }
            return true;
        }

        private void ReadDimension(DI.OpenXmlReader xmlReader)
        {
            // The scan stops at sheetData, because the worksheet schema places the dimension
            // before the row data.
            while (!isDimensionRead && xmlReader.Read()) {
                if (xmlReader.IsStartElement && xmlReader.ElementType == typeof(DS.SheetData)) break;
                if (xmlReader.IsStartElement && xmlReader.ElementType == typeof(DS.SheetDimension)) {
                    var sections = ((DS.SheetDimension)xmlReader.LoadCurrentElement()!).Reference!.Value!.Split(':');
                    // Only the last corner sets the column count, so counting starts at column A.
                    // For "B2:D5" that gives 4 columns but 5 - 2 + 1 = 4 rows. A single reference
                    // like "A1" uses the same cell for both ends.
                    columnCount = ExcelConvert.GetColumnIndex(sections.Last()) + 1;
                    rowCount = ExcelConvert.GetRowIndex(sections.Last()) - ExcelConvert.GetRowIndex(sections.First()) + 1;
                    isDimensionRead = true;

                    // A reported 1x1 sheet without any rows is treated as empty. The flag is
                    // already set at this point, so the nested row enumeration does not read the
                    // dimension again.
                    if (columnCount == 1 && rowCount == 1 && !Rows.Any()) {
                        columnCount = 0;
                        rowCount = 0;
                    }
                }
            }
        }

        private sealed class ExcelRowReaderEnumerable : IEnumerable<ExcelRowReader>
        {
            private readonly ExcelSheetReader sheetReader;

            public ExcelRowReaderEnumerable(ExcelSheetReader sheetReader)
            {
                this.sheetReader = sheetReader;
            }

            public IEnumerator<ExcelRowReader> GetEnumerator()
            {
                return new ExcelRowReaderEnumerator(sheetReader);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private sealed class ExcelRowReaderEnumerator : IEnumerator<ExcelRowReader>
        {
            private readonly ExcelSheetReader sheetReader;
            private DI.OpenXmlReader? xmlReader;
            public ExcelRowReader Current { get; private set; } = default!;

            object IEnumerator.Current => Current;

            public ExcelRowReaderEnumerator(ExcelSheetReader sheetReader)
            {
                this.sheetReader = sheetReader;
            }

            /// <summary>
            /// Opens the reader on first use, then reads forward to the next Row start element.
            /// Each Current is a new ExcelRowReader over that loaded Row, and MoveNext returns
            /// false at the end of the part.
            /// </summary>
            public bool MoveNext()
            {
                NeedXmlReader();
                bool canMove = false;

                while (!canMove && xmlReader!.Read()) {
                    if (xmlReader.IsStartElement && xmlReader.ElementType == typeof(DS.Row)) {
                        Current = new ExcelRowReader(sheetReader, (DS.Row)xmlReader.LoadCurrentElement()!);
                        canMove = true;
                    }
                }

                return canMove;
            }

            public void Reset()
            {
                // Dropping the reader makes the next MoveNext start again from the beginning of
                // the part.
                DisposeXmlReader();
            }

            public void Dispose()
            {
                DisposeXmlReader();
            }

            private void NeedXmlReader()
            {
                if (xmlReader != null) return;

                xmlReader = sheetReader.CreateXmlReader();
                if (!sheetReader.isDimensionRead) {
                    // Reading the dimension on this same reader consumes the elements before
                    // sheetData, so the row search continues directly inside the row data.
                    sheetReader.ReadDimension(xmlReader);
                }
            }

            private void DisposeXmlReader()
            {
                xmlReader?.Dispose();
                xmlReader = null;
            }
        }
    }
}
