namespace Jaltalia.Office.Excel.Internal
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class for representing section of Excel header or footer element.
    /// </summary>
    public sealed class ExcelHeaderFooterSection
    {
        private readonly ExcelHeaderFooterBase owner;
        private readonly SectionType sectionType;

        private SectionContentType contentType;
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelHeaderFooterSection" /> class.
        /// </summary>
        /// <param name="owner">The header or footer element owning the instance.</param>
        /// <param name="sectionType">The type of section.</param>
        internal ExcelHeaderFooterSection(ExcelHeaderFooterBase owner, SectionType sectionType)
        {
            this.owner = owner;
            this.sectionType = sectionType;
        }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public SectionContentType ContentType
        {
            get
            {
                return this.contentType;
            }

            set
            {
                // Setting the content type always rebuilds the owner's text, even when the value
                // is unchanged.
                this.contentType = value;
                this.owner.ContentChanged();
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
                // Setting text also switches the section to Text content, which triggers the owner
                // rebuild.
                this.ContentType = SectionContentType.Text;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents string in the Excel format representing this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents string in the Excel format representing this instance.</returns>
        public override string ToString()
        {
            // A section with no content contributes nothing, so its section code is omitted too.
            if (this.ContentType == SectionContentType.None)
            {
                return string.Empty;
            }

            // The result is the section code followed by the content, for example "&C" and "&P"
            // give "&C&P" for a centered page number.
            return this.SectionString + this.ContentString;
        }

        private string SectionString
        {
            get
            {
                return this.sectionType switch
                {
                    SectionType.Left => "&L",
                    SectionType.Center => "&C",
                    SectionType.Right => "&R",
                    _ => throw BasicExceptionBuilder.SwitchClauseDefaultError(this.sectionType)
                };
            }
        }

        [SuppressMessage("Style", "IDE0072:Add missing cases")]
        private string ContentString
        {
            get
            {
                // The text is inserted as given, so any ampersands in it are read as codes by the
                // spreadsheet program.
                return this.ContentType switch
                {
                    SectionContentType.Date => "&D",
                    SectionContentType.PageNumber => "&P",
                    SectionContentType.Text => this.Text,
                    _ => throw BasicExceptionBuilder.SwitchClauseDefaultError(this.sectionType)
                };
            }
        }
    }
}
