namespace Jaltalia.Office.Excel.Internal
{
    using System.Collections.Generic;
    using System.Text;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// Base class for representing Excel header and footer.
    /// </summary>
    public abstract class ExcelHeaderFooterBase
    {
        private readonly XstringType content;

        /// <summary>
        /// Sections are created lazily on first access, so a section that is never read never
        /// appears in the output.
        /// </summary>
        private readonly Dictionary<SectionType, ExcelHeaderFooterSection> sections = new Dictionary<SectionType, ExcelHeaderFooterSection>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelHeaderFooterBase"/> class.
        /// </summary>
        /// <param name="headerFooter">The collection containing the header and footer elements.</param>
        /// <param name="content">The content part of the element.</param>
        internal ExcelHeaderFooterBase(HeaderFooter headerFooter, XstringType content)
        {
            // The content element is attached to the header/footer collection once here and only
            // its text changes afterwards.
            this.content = content;
            headerFooter.Append(this.content);
        }

        /// <summary>
        /// Gets or sets the header or footer margin in centimeters.
        /// </summary>
        /// <value>The header or footer margin in centimeters.</value>
        public abstract double Margin { get; set; }

        /// <summary>
        /// Gets the left section of header or footer element.
        /// </summary>
        /// <value>The left section of the <see cref="ExcelHeader"/> or  <see cref="ExcelFooter"/> element.</value>
        public ExcelHeaderFooterSection Left => this.GetSection(SectionType.Left);

        /// <summary>
        /// Gets the center section of header or footer element.
        /// </summary>
        /// <value>The center section of the <see cref="ExcelHeader"/> or  <see cref="ExcelFooter"/> element.</value>
        public ExcelHeaderFooterSection Center => this.GetSection(SectionType.Center);

        /// <summary>
        /// Gets the right section of header or footer element.
        /// </summary>
        /// <value>The right section of the <see cref="ExcelHeader"/> or  <see cref="ExcelFooter"/> element.</value>
        public ExcelHeaderFooterSection Right => this.GetSection(SectionType.Right);

        private ExcelHeaderFooterSection GetSection(SectionType sectionType)
        {
            if (!this.sections.TryGetValue(sectionType, out ExcelHeaderFooterSection result))
            {
                result = new ExcelHeaderFooterSection(this, sectionType);
                this.sections.Add(sectionType, result);
            }

            return result;
        }

        /// <summary>
        /// Called by a section after any change, so the stored text is always rebuilt from all
        /// sections.
        /// </summary>
        internal void ContentChanged()
        {
            this.content.Text = this.ToString();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> which can be inserted as a header or footer element in an Excel file.
        /// </summary>
        /// <returns>The string which can be inserted as a header or footer element in an Excel file.</returns>
        public override string ToString()
        {
            var result = new StringBuilder();

            // Sections are written in the order they were first accessed, not in left, center,
            // right order.
            foreach (var section in this.sections.Values)
            {
                result.Append(section.ToString());
            }

            return result.ToString();
        }
    }
}
