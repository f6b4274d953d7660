using DocumentFormat.OpenXml.Wordprocessing;
using Jaltalia.Office.Word.Internal;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Jaltalia.Office.Word.Style
{
    /// <summary>
    /// Represents a paragraph style.
    /// </summary>
    public sealed class WordParagraphStyle : WordStyleBase
    {
        /// <summary>
        /// Represents a paragraph style.
        /// </summary>
        public WordParagraphStyle(string styleId) : base(styleId, StyleValues.Paragraph)
        {}

        /// <summary>
        /// Represents a paragraph style.
        /// </summary>
        public WordParagraphStyle(string styleId, WordOutlineLevel level) : base(styleId, StyleValues.Paragraph)
        {
            // The enum value is written as the outline level number.
            this.ParagraphProperties.OutlineLevel = new OutlineLevel
            {
                Val = (int)level
            };
        }

        /// <summary>
        /// Specifies the paragraph indents.
        /// </summary>
        public WordIndent Indent
        {
            // Stored in the shared style properties, so the paragraph style and its properties
            // object stay in step.
            get => this.WordParagraphStyleProperties.Indent;
            set => this.WordParagraphStyleProperties.Indent = value;
        }

        /// <summary>
        /// Specifies the spacing the paragraph has.
        /// </summary>
        /// <remarks>
        /// This is NOT the space between the lines,
        /// but the whole space the paragraph will
        /// use in the page.
        /// 
        /// The unit is in Pt.
        /// </remarks>
        public WordSpacing ParagraphSpacing
        {
            // Values are stored as given, with no conversion from the unit named above.
            get => this.WordParagraphStyleProperties.ParagraphSpacing;
            set => this.WordParagraphStyleProperties.ParagraphSpacing = value;
        }

        /// <summary>
        /// Gets or sets the background color of the paragraph.
        /// </summary>
        /// <remarks>
        /// The default is <see cref="Color.Transparent"/>.
        /// </remarks>
        public Color BackColor
        {
            get => this.WordParagraphStyleProperties.BackColor;
            set => this.WordParagraphStyleProperties.BackColor = value;
        }
    }
}
