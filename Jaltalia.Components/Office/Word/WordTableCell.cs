/*
 * Wraps an OpenXML table cell that holds one paragraph with one run, and exposes its text,
 * paragraph style, shading and keep-with-next flag. The style id, shading and keep-next elements
 * are created on first use and cached in fields, and the getters read these fields rather than the
 * XML. KeepNext is internal and is set by WordTableRow, so every cell in a row follows the row's
 * value.
 */
using System.Drawing;
using Jaltalia.Office.Word.Internal;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = System.Drawing.Color;

namespace Jaltalia.Office.Word
{
    /// <summary>
    /// Represents the table cell.
    /// </summary>
    public sealed class WordTableCell
    {
        private readonly TableCellProperties tableCellProperties;
        private readonly Paragraph paragraph;
        private readonly ParagraphProperties paragraphProperties;
        private readonly Run run;
        private ParagraphStyleId styleId;
        private Shading cellShading;
        private KeepNext keepNext;

        /// <summary>
        /// Represents the table cell.
        /// </summary>
        public WordTableCell()
        {
            this.TableCell = new TableCell();

            this.tableCellProperties = this.TableCell.AppendChild(new TableCellProperties());
            this.paragraph = this.TableCell.AppendChild(new Paragraph());
            this.run = this.paragraph.AppendChild(new Run());
            // ParagraphProperties is prepended so that it sits before the run, because a
            // paragraph's properties must be its first child. The run starts empty, with no Text
            // element.
            this.paragraphProperties = this.paragraph.PrependChild(new ParagraphProperties());
        }

        internal TableCell TableCell { get; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get => WordStringSplitter.GetString(this.run);
            // Each set appends through WordStringSplitter.SetString without clearing the run, so
            // setting Text twice leaves both texts in the cell.
            set => WordStringSplitter.SetString(this.run, value);
        }

        /// <summary>
        /// Specifies the paragraph style of the table cell.
        /// </summary>
        /// <remarks>
        /// This could be really useful for the static tools 
        /// e.g. the ToC.
        /// </remarks>
        public string ParagraphStyleId
        {
            // Returns null until a style id has been set.
            get => this.styleId?.Val;

            set
            {
                if (this.styleId == null)
                    this.styleId = this.paragraphProperties.ParagraphStyleId = new ParagraphStyleId();

                this.styleId.Val = value;
            }
        }

        /// <summary>
        /// Gets or sets the cell shading (cell-coloring).
        /// </summary>
        public Color CellShading
        {
            get
            {
                if (this.cellShading == null)
                    return Color.Transparent;

                return WordColorConverter.CreateARGBColorFromString(this.cellShading.Fill.Value);
            }
            set
            {
                if (this.cellShading == null)
                {
                    // The first set adds a Shading with color auto and the clear pattern, so the
                    // fill shows as a plain background. Later sets change only Fill.
                    this.cellShading = this.tableCellProperties.AppendChild(new Shading());
                    this.cellShading.Color = "auto";
                    this.cellShading.Val = ShadingPatternValues.Clear;
                }

                this.cellShading.Fill = WordColorConverter.CreateRRBBGGColorString(value);
            }
        }

        internal bool KeepNext
        {
            get => !(this.keepNext is null);
            set
            {
                // Setting true twice adds no second KeepNext. Setting false removes every KeepNext
                // child and then clears the cache.
                if (value && this.keepNext == null)
                {
                    this.keepNext = this.paragraphProperties.KeepNext = new KeepNext();
                    return;
                }

                if (!value && this.keepNext != null)
                {
                    this.paragraphProperties.RemoveAllChildren<KeepNext>();
                    this.keepNext = null;
                }
            }
        }
    }
}
