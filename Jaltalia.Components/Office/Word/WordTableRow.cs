using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;

namespace Jaltalia.Office.Word
{
    /// <summary>
    /// Represents a collection of table cells and exposes
    /// various settings for controling the appearance
    /// of the table row.
    /// </summary>
    public sealed class WordTableRow
    {
        /// <summary>
        /// The row holds the cell list and the XML row side by side, and AddTableCell keeps them in
        /// the same order.
        /// </summary>
        private readonly TableRowProperties tableRowProperties;
        private TableRowHeight tableRowHeight;
        private bool keepNext;
        private readonly List<WordTableCell> tableCells = new List<WordTableCell>();

        /// <summary>
        /// Represents a collection of table cells and exposes
        /// various settings for controling the appearance
        /// of the table row.
        /// </summary>
        public WordTableRow(params WordTableCell[] tableCells)
        {
            this.TableRow = new DocumentFormat.OpenXml.Wordprocessing.TableRow();
            this.tableRowProperties = this.TableRow.AppendChild(new TableRowProperties());

            if (tableCells != null)
            {
                foreach (var cell in tableCells)
                    this.AddTableCell(cell);
            }
        }

        internal TableRow TableRow { get; }

        /// <summary>
        /// Specifies the row height of the table row.
        /// </summary>
        public int RowHeight
        {
            get
            {
                // A row with no height set, or a height element without a value, reports zero.
                if (this.tableRowHeight == null)
                    return default;

                if (!this.tableRowHeight.Val.HasValue)
                    return default;

                return (int)this.tableRowHeight.Val.Value;
            }
            set
            {
                if (this.tableRowHeight == null)
                {
                    // The height rule is Exact, so content taller than the row is clipped rather
                    // than growing the row.
                    this.tableRowHeight = this.tableRowProperties.AppendChild(new TableRowHeight() { HeightType = HeightRuleValues.Exact });
                }

                // A negative value wraps around when cast to uint; for example -1 becomes
                // 4294967295.
                this.tableRowHeight.Val = (uint)value;
            }
        }

        /// <summary>
        /// Gets the collection of table cells.
        /// </summary>
        public IList<WordTableCell> TableCells => this.tableCells;

        /// <summary>
        /// Specifies the next element in the document
        /// should appear on the same page as its contents.
        /// </summary>
        /// <remarks>
        /// For instance, this could prevent that a caption (first row)
        /// would appear on another page than the table itself (second row).
        /// 
        /// This property applies to all the cells in the collection.
        /// </remarks>
        public bool KeepNext
        {
            get => this.keepNext;
            set
            {
                // The value is stored first so that cells added later through AddTableCell take on
                // the same setting.
                this.keepNext = value;
                foreach (var cell in this.tableCells)
                    cell.KeepNext = this.keepNext;
            }
        }

        /// <summary>
        /// Adds the table cell to the collection.
        /// </summary>
        public void AddTableCell(WordTableCell tableCell)
        {
            if (tableCell is null)
                throw new ArgumentNullException(nameof(tableCell));

            // A new cell takes on the row's current keep-with-next value, for example true if
            // KeepNext was set before.
            tableCell.KeepNext = this.keepNext;
            this.tableCells.Add(tableCell);
            this.TableRow.AppendChild(tableCell.TableCell);
        }
    }
}
