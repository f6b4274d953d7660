using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// A writer for a single sheet based upon the
    /// <a href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.spreadsheet?view=openxml-2.8.1">
    /// OpenXML SDK</a>. This API contains DocumentFormat.OpenXML references.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    [PublicAPI]
    public sealed partial class ExcelSheetWriter
    {
        private DocumentFormat.OpenXml.Spreadsheet.MergeCells mergeCells;
        private readonly DocumentFormat.OpenXml.Spreadsheet.Sheet sheet;
        private readonly DocumentFormat.OpenXml.Spreadsheet.SheetDimension sheetDimension;
        private readonly DocumentFormat.OpenXml.Spreadsheet.SheetView sheetView;
        private readonly SortedList<int, ExcelRowWriter> rows = new SortedList<int, ExcelRowWriter>();
        private Internal.ExcelColumnWriterCollection columns;
        private Internal.ExcelPageSetup pageSetup;
        private Internal.ExcelExtensionList extensionList;
        private int maxRowIndex, maxColumnIndex;

        internal ExcelSheetWriter(
            [NotNull] ExcelFileWriter fileWriter,
            string name)
        {
            this.ValidateSheetName(name);
            this.FileWriter = fileWriter;
            this.Name = name;

            // The x14ac prefix is marked ignorable so readers that do not understand it can skip
            // attributes such as DyDescent.
            this.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet() {
                MCAttributes = new DocumentFormat.OpenXml.MarkupCompatibilityAttributes() {
                    Ignorable = "x14ac"
                },
            };

            this.Worksheet.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            this.Worksheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            this.Worksheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            this.sheetDimension = new DocumentFormat.OpenXml.Spreadsheet.SheetDimension() {
                Reference = "A1",
            };

            this.sheetView = new DocumentFormat.OpenXml.Spreadsheet.SheetView() {
                WorkbookViewId = 0U,
            };

            // Only the first sheet added to the file starts tab-selected.
            this.IsTabSelected = this.FileWriter.Sheets.IsNullOrEmpty();

            var sheetViews = new DocumentFormat.OpenXml.Spreadsheet.SheetViews(this.sheetView);

            var sheetFormatProperties = new DocumentFormat.OpenXml.Spreadsheet.SheetFormatProperties {
                BaseColumnWidth = 10U,
                DefaultRowHeight = 15D,
                DyDescent = 0.25D,
            };

            this.SheetData = new DocumentFormat.OpenXml.Spreadsheet.SheetData();

            // The elements are appended in the order the worksheet schema expects: dimension,
            // views, format properties, then sheet data. Later inserts are made relative to
            // SheetData to keep this order.
            this.Worksheet.Append(
                this.sheetDimension,
                sheetViews,
                sheetFormatProperties,
                this.SheetData);

            var worksheetPart = fileWriter.WorkbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = this.Worksheet;

            this.sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet() {
                Id = fileWriter.WorkbookPart.GetIdOfPart(worksheetPart),
                SheetId = (uint)(fileWriter.Sheets.Count + 1),
                Name = name,
            };

            fileWriter.ExcelSheets.Append(this.sheet);
        }

        private Internal.ExcelExtensionList ExtensionList {
            get {
                if (this.extensionList == null) {
                    this.extensionList = new Internal.ExcelExtensionList(this);
                    // The extension list is appended at the end of the worksheet only once, on
                    // first use, so it follows every element already present.
                    this.Worksheet.Append(this.extensionList.WorksheetExtensionList);
                }

                return this.extensionList;
            }
        }

        /// <summary>
        /// Gets the name of the sheet.
        /// </summary>
        /// <value>
        /// The name of the sheet.
        /// </value>
        [PublicAPI]
        public string Name { get; }

        /// <summary>
        /// Gets the row count.
        /// </summary>
        /// <value>
        /// The row count.
        /// </value>
        [PublicAPI]
        public int RowCount => this.rows.Count;

        internal DocumentFormat.OpenXml.Spreadsheet.SheetData SheetData { get; }

        internal ExcelFileWriter FileWriter { get; }

        internal DocumentFormat.OpenXml.Spreadsheet.Worksheet Worksheet { get; }

        /// <summary>
        /// Widens the sheet dimension reference so it always covers the largest row and column
        /// index seen so far. A null index leaves that axis unchanged, and smaller indexes never
        /// shrink the range.
        /// </summary>
        internal void EnsureRange(int? rowIndex, int? columnIndex)
        {
            bool shouldSetRef = false;

            if (rowIndex.HasValue && rowIndex.Value > this.maxRowIndex) {
                this.maxRowIndex = rowIndex.Value;
                shouldSetRef = true;
            }

            if (columnIndex.HasValue && columnIndex.Value > this.maxColumnIndex) {
                this.maxColumnIndex = columnIndex.Value;
                // Either axis growing is enough to rewrite the reference.
                shouldSetRef = shouldSetRef || true;
            }

            if (shouldSetRef) {
                this.sheetDimension.Reference = "A1:" + ExcelConvert.GetCellReference(this.maxRowIndex, this.maxColumnIndex);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tab selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is tab selected; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [PublicAPI]
        public bool IsTabSelected {
            get => this.sheetView.TabSelected;
            set => this.sheetView.TabSelected = value;
        }

        /// <summary>
        /// Gets or sets the zoom scale.
        /// </summary>
        /// <value>
        /// The zoom scale.
        /// </value>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [PublicAPI]
        public int ZoomScale {
            // Without a zoom scale set, the default of 100 is read.
            get => (int)(this.sheetView.ZoomScale?.Value ?? 100);
            set => this.sheetView.ZoomScale = (uint)value;
        }

        /// <summary>
        /// Freezes the pane at the specified <see cref="ExcelCellWriter" />.
        /// </summary>
        /// <param name="leftTop">The left top.</param>
        /// <exception cref="ArgumentNullException">leftTop</exception>
        [PublicAPI]
        public void FreezePane([NotNull] ExcelCellWriter leftTop)
        {
            if (leftTop == null) {
                throw new ArgumentNullException(nameof(leftTop));
            }

            var pane = this.Pane;

            pane.TopLeftCell = ExcelConvert.GetCellReference(leftTop.Row.RowIndex, leftTop.ColumnIndex);
            pane.State = PaneStateValues.Frozen;
            // The split counts are the number of frozen rows and columns in front of the top-left
            // cell. For a top-left cell at row index 2 and column index 1, two rows and one column
            // are frozen; a zero index leaves that split unset.
            pane.VerticalSplit = leftTop.Row.RowIndex > 0 ? new DocumentFormat.OpenXml.DoubleValue((double)leftTop.Row.RowIndex) : null;
            pane.HorizontalSplit = leftTop.ColumnIndex > 0 ? new DocumentFormat.OpenXml.DoubleValue((double)leftTop.ColumnIndex) : null;
        }

        [NotNull]
        private Pane Pane {
            get {
                // Reuses an existing pane so repeated freezes overwrite the same element instead
                // of adding a second one.
                var pane = this.sheetView.Elements<Pane>().FirstOrDefault();

                if (pane == null) {
                    this.sheetView.Append(
                        pane = new Pane());
                }

                return pane;
            }
        }

        internal void SetDefinedName(string definedName, string value) => this.FileWriter.SetDefinedName(this, definedName, value);

        /// <summary>
        /// Gets a <see cref="ExcelRowWriter" /> having the specified row index.
        /// </summary>
        /// <value>
        /// The <see cref="ExcelRowWriter" />.
        /// </value>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>
        /// A <see cref="ExcelRowWriter" /> associated with this <see cref="ExcelSheetWriter" />.
        /// </returns>
        [PublicAPI]
        [NotNull]
        public ExcelRowWriter this[int rowIndex] {
            get {
                if (!this.rows.TryGetValue(rowIndex, out var rowWriter)) {
                    // A null placeholder is added first so IndexOfKey can locate where the new key
                    // sorts; the next entry after it is the following row, passed as sibling so
                    // the new row can be placed before it and SheetData stays in row order. The
                    // placeholder is replaced two lines down.
                    this.rows.Add(rowIndex, null); // forces IndexOfKey to return a valid value
                    var index = this.rows.IndexOfKey(rowIndex);
                    // When the new row sorts last there is no following row and the sibling is
                    // null.
                    var sibling = index < this.rows.Count - 1 ? this.rows.Values[index + 1] : null;
                    rowWriter = new ExcelRowWriter(this, rowIndex, sibling);
                    this.rows[rowIndex] = rowWriter;
                    this.EnsureRange(rowIndex, null);
                }

                return rowWriter;
            }
        }

        /// <summary>
        /// Gets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        [PublicAPI]
        [NotNull]
        public Internal.ExcelColumnWriterCollection Columns =>
            LazyInitializer.EnsureInitialized(
                ref this.columns,
                this.CreateColumns);

        [NotNull]
        [MustUseReturnValue]
        private Internal.ExcelColumnWriterCollection CreateColumns()
        {
            var collection = new Internal.ExcelColumnWriterCollection(this);
            // Columns are inserted before SheetData because the worksheet schema requires the
            // column definitions to come first.
            this.Worksheet.InsertBefore(
                collection.Columns,
                this.SheetData);

            return collection;
        }

        /// <summary>
        /// Gets the page setup.
        /// </summary>
        /// <value>
        /// The page setup.
        /// </value>
        [PublicAPI]
        [NotNull]
        public Internal.ExcelPageSetup PageSetup => LazyInitializer.EnsureInitialized(
            ref this.pageSetup,
            () => new Internal.ExcelPageSetup(this));

        /// <summary>
        /// The MergeCells element is created on first use and inserted right after SheetData,
        /// because the worksheet schema orders child elements and merge cells must follow the sheet
        /// data.
        /// </summary>
        internal void Merge([NotNull] IEnumerable<ExcelCellWriter> cells)
        {
            if (this.mergeCells == null) {
                this.mergeCells = new DocumentFormat.OpenXml.Spreadsheet.MergeCells { Count = 0 };

                this.Worksheet.InsertAfter(
                    this.mergeCells,
                    this.SheetData);
            }

            this.mergeCells.Append(
                new DocumentFormat.OpenXml.Spreadsheet.MergeCell() {
                    Reference = GetRangeForMerge(cells),
                });

            // Count is kept equal to the number of appended MergeCell elements.
            ++this.mergeCells.Count;
        }

        /// <summary>
        /// Takes the smallest and largest row index and the smallest and largest column index
        /// separately, so the range is the bounding box of all cells. Cells at (3,1) and (1,4) give
        /// the range from (1,1) to (3,4). An empty sequence makes First throw.
        /// </summary>
        private static string GetRangeForMerge(IEnumerable<ExcelCellWriter> mergeCells)
        {
            var rows = mergeCells
                .OrderBy(cell => cell.Row.RowIndex)
                .Select(cell => cell.Row.RowIndex);

            var columns = mergeCells
                .OrderBy(cell => cell.ColumnIndex)
                .Select(cell => cell.ColumnIndex);

            var firstRow = rows.First();
            var lastRow = rows.Last();

            var firstColumn = columns.First();
            var lastColumn = columns.Last();

            return ExcelConvert.GetCellReference(firstRow, firstColumn)
                + ":" + ExcelConvert.GetCellReference(lastRow, lastColumn);
        }

        /// <summary>
        /// Creates a new <see cref="ExcelValidator"/>.
        /// </summary>
        /// <param name="sourceColumn">The source column.</param>
        /// <returns>
        /// The validator.
        /// </returns>
        /// <exception cref="ArgumentNullException">sourceColumn</exception>
        [PublicAPI]
        [NotNull]
        public ExcelValidator CreateValidator([NotNull] ExcelColumnWriter sourceColumn)
        {
            if (sourceColumn == null) {
                throw new ArgumentNullException(nameof(sourceColumn));
            }

            return this.ExtensionList.CreateValidator(sourceColumn);
        }

        /// <summary>
        /// Inserts an image on the current sheet in the specified column and row position.  Note that the position
        /// is zero-based.
        /// </summary>
        /// <param name="image">The image to insert.</param>
        /// <param name="columnIndex">The column index.</param>
        /// <param name="rowIndex">The row index.</param>
        [PublicAPI]
        public void InsertImage([NotNull] System.Drawing.Image image, int columnIndex, int rowIndex)
        {
            if (image == null) {
                throw new ArgumentNullException(nameof(image));
            }

            Internal.ExcelImage.InsertImage(this, image, columnIndex, rowIndex);
        }

        /// <summary>
        /// Before Columns has been used, no column writers exist and this returns false with a null
        /// result, without creating the collection.
        /// </summary>
        internal bool TryGetColumnWriter(int columnIndex, [MaybeNullWhen(false), NotNullWhen(true)] out ExcelColumnWriter result)
        {
            result = null;
            return this.columns?.TryGetColumnWriter(columnIndex, out result) ?? false;
        }

        /// <summary>
        /// Removes the column at the specified <paramref name="columnIndex"/>.
        /// </summary>
        /// <param name="columnIndex">The column index.</param>
        [PublicAPI]
        public void RemoveColumn(int columnIndex)
        {
            this.RemoveColumns(new[] { columnIndex });
        }

        /// <summary>
        /// Removes the columns at the specified <paramref name="columnIndexes"/>.
        /// </summary>
        /// <param name="columnIndexes">The column indexes.</param>
        /// <exception cref="ArgumentNullException">columnIndexes</exception>
        [UsedImplicitly]
        public void RemoveColumns([NotNull] IEnumerable<int> columnIndexes)
        {
            if (columnIndexes == null) {
                throw new ArgumentNullException(nameof(columnIndexes));
            }

            // An empty sequence leaves the sheet untouched.
            if (!columnIndexes.Any()) {
                return;
            }

            var csvHelper = new Internal.ExcelColumnNumberHelper(columnIndexes);
            this.Columns.RemoveColumns(csvHelper);

            // Every row drops the same columns as the column definitions, so cell positions stay
            // aligned with their columns.
            foreach (var rowWriter in this.rows.Values) {
                rowWriter.RemoveColumns(csvHelper);
            }

            // Reduces the largest column index by the number of columns removed, then rewrites the
            // dimension. The row range is unchanged.
            this.maxColumnIndex -= csvHelper.Count;
            this.sheetDimension.Reference = "A1:" + ExcelConvert.GetCellReference(this.maxRowIndex, this.maxColumnIndex);
        }

        /// <summary>
        /// Auto-sizes each of the columns in the current instance.
        /// </summary>
        /// <param name="culture">
        /// The <see cref="System.Globalization.CultureInfo" /> that is to be used when auto-sizing columns.
        /// </param>
        /// <remarks>
        /// This method is computationally intensive, especially when the underlying data is dynamic (non-text) and
        /// when the row count of the current instance is large.
        /// </remarks>
        [PublicAPI]
        public void AutoFitColumns(System.Globalization.CultureInfo culture)
        {
            // A 1x1 bitmap supplies the Graphics used to measure text. The font cache, bitmap and
            // graphics are shared by all columns and disposed together.
            using (var fontCache = new Internal.FontCache(this.FileWriter.StyleSheet))
            using (System.Drawing.Image image = new System.Drawing.Bitmap(1, 1))
            using (var graphics = System.Drawing.Graphics.FromImage(image)) {
                // Column indexes run from 0 through the largest one seen, inclusive.
                for (var index = 0; index <= this.maxColumnIndex; ++index) {
                    this.Columns[index].AutoFit(
                        culture,
                        fontCache,
                        graphics);
                }
            }
        }

        /// <summary>
        /// The regular expression for invalid sheet names.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex invalidSheetNameCharacters
            = new System.Text.RegularExpressions.Regex(@"[\[\]\*\?\/\\]", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Sheet names longer than this are rejected by ValidateSheetName.
        /// </summary>
        private const int maxSheetNameLength = 31;
    }
}
