using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal
{
    /// <summary>
    /// Class for representing Excel header.
    /// </summary>
    public sealed class ExcelHeader : ExcelHeaderFooterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelHeader"/> class.
        /// </summary>
        /// <param name="headerFooter">The collection containing the header and footer elements.</param>
        /// <param name="pageMargins">The object containing page margins.</param>
        internal ExcelHeader(HeaderFooter headerFooter, PageMargins pageMargins)
            : base(headerFooter, new OddHeader())
        {
            this.pageMargins = pageMargins;
        }

        /// <summary>
        /// Gets or sets the header margin in centimeters.
        /// </summary>
        /// <value>The header margin in centimeters.</value>
        public override double Margin
        {
            get
            {
                // Page margins are stored in inches; 1 inch gives 2.54 cm.
                return this.pageMargins.Header.Value * 2.54;
            }

            set
            {
                // Centimeters are converted back to inches, so 2.54 cm is stored as 1.
                this.pageMargins.Header = value / 2.54;
            }
        }

        private readonly PageMargins pageMargins;
    }
}
