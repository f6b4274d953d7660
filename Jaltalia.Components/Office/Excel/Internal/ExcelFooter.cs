using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal
{
    /// <summary>
    /// Class for representing Excel footer.
    /// </summary>
    public sealed class ExcelFooter : ExcelHeaderFooterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelFooter"/> class.
        /// </summary>
        /// <param name="headerFooter">The collection containing the header and footer elements.</param>
        /// <param name="pageMargins">The object containing page margins.</param>
        internal ExcelFooter(HeaderFooter headerFooter, PageMargins pageMargins)
            : base(headerFooter, new OddFooter())
        {
            this.pageMargins = pageMargins;
        }

        /// <summary>
        /// Gets or sets the footer margin in centimeters.
        /// </summary>
        /// <value>The footer margin in centimeters.</value>
        public override double Margin
        {
            get
            {
                // Page margins are stored in inches; 1 inch gives 2.54 cm.
                return this.pageMargins.Footer.Value * 2.54;
            }

            set
            {
                // Centimeters are converted back to inches, so 2.54 cm is stored as 1.
                this.pageMargins.Footer = value / 2.54;
            }
        }

        private readonly PageMargins pageMargins;
    }
}
