/*
 * Builds an OpenXML table element and its properties, with either single-line borders or a named
 * table style. AddTableRow stores each WordTableRow in a list and appends its underlying TableRow
 * to the table, so list order and XML order match. InsertText works directly on the XML to
 * overwrite text in an existing cell.
 */
using Jaltalia.Office.Word.Internal;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Office.Word
{
    using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
    /// <summary>
    /// Represents the table.
    /// </summary>
    public sealed class WordTable
    {
        private readonly TableProperties tableProperties;
        private readonly TableLook tableLook;
        private readonly List<WordTableRow> rows = new List<WordTableRow>();

        /// <summary>
        /// Represents the table.
        /// </summary>
        public WordTable() : this(true)
        { }

        /// <summary>
        /// Represents the table.
        /// </summary>
        public WordTable(bool hasBorders)
        {
            // The Table initializer runs before any constructor body, so Table already exists
            // here. TableProperties is appended ahead of any rows added later.
            this.tableProperties = this.Table.AppendChild(new TableProperties());
            this.tableLook = this.tableProperties.AppendChild(new TableLook());
            this.tableLook.FirstColumn = true;
            this.tableLook.FirstRow = true;
            this.tableLook.LastColumn = true;
            this.tableLook.LastRow = true;
            this.tableLook.NoHorizontalBand = false;
            this.tableLook.NoVerticalBand = false;

            if (!hasBorders)
                return;

            this.SetBorders();
        }

        /// <summary>
        /// Represents the table.
        /// </summary>
        public WordTable(string styleId) : this(false)
        {
            // This chains to the borderless constructor, so a styled table gets its borders only
            // from the named style.
            this.tableProperties.TableStyle = new TableStyle() { Val = styleId };
        }

        internal Table Table { get; } = new DocumentFormat.OpenXml.Wordprocessing.Table();

        /// <summary>
        /// Inserts text.
        /// </summary>
        public void InsertText(int rowIndex, int columnIndex, string text)
        {
            // The variable named table holds the row, and row holds the cell. Indices count only
            // TableRow and TableCell children, and ElementAt throws when an index is past the end.
            var table = this.Table.Elements<TableRow>().ElementAt(rowIndex);
            var row = table.Elements<TableCell>().ElementAt(columnIndex);
            var paragraph = row.Elements<Paragraph>().First();
            var run = paragraph.Elements<Run>().First();
            // First throws when the run has no Text, which is the case for a WordTableCell whose
            // Text was never set. Only the first Text is replaced, so any further Text and Break
            // elements stay.
            var wordText = run.Elements<Text>().First();
            wordText.Text = text;
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        public void AddTableRow(WordTableRow tableRow)
        {
            if (tableRow is null)
                return;

            // Rows exposes this same list, so a row added to it directly never reaches the XML;
            // only this method keeps the two in step.
            this.rows.Add(tableRow);
            this.Table.AppendChild(tableRow.TableRow);
        }

        /// <summary>
        /// Gets the rows within this table.
        /// </summary>
        public IList<WordTableRow> Rows => this.rows;

        private void SetBorders()
        {
            // Sets all eight border kinds to single lines: start/end and left/right for the outer
            // edges, plus top, bottom and the inside horizontal and vertical lines.
            this.tableProperties.TableBorders =
                new TableBorders()
                {
                    TopBorder = new TopBorder()
                    {
                        Val = BorderValues.Single
                    },
                    StartBorder = new StartBorder()
                    {
                        Val = BorderValues.Single
                    },
                    EndBorder = new EndBorder()
                    {
                        Val = BorderValues.Single
                    },
                    BottomBorder = new BottomBorder()
                    {
                        Val = BorderValues.Single
                    },
                    LeftBorder = new LeftBorder()
                    {
                        Val = BorderValues.Single
                    },
                    RightBorder = new RightBorder()
                    {
                        Val = BorderValues.Single
                    },
                    InsideHorizontalBorder = new InsideHorizontalBorder()
                    {
                        Val = BorderValues.Single
                    },
                    InsideVerticalBorder = new InsideVerticalBorder()
                    {
                        Val = BorderValues.Single
                    }
                };
        }
    }
}
