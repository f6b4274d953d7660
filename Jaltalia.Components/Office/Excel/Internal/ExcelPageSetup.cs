/*
 * Sets up printing for one worksheet. The constructor appends page margins, page setup and a
 * header/footer element to the sheet, in that order, which follows the sequence SpreadsheetML
 * requires for these elements. It then wraps the one HeaderFooter element and the shared margins
 * in Header and Footer objects. Margins are stored in inches but read and written in centimetres.
 * SetPrintTitles stores the rows and columns that repeat on every printed page as the sheet's
 * built-in print-titles defined name.
 */
using System;
using System.Text;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal
{
    public sealed class ExcelPageSetup
    {
        internal const double CmPerInch = 2.54;

        private readonly ExcelSheetWriter sheet;
        /// <summary>
        /// A4 paper size is set on this element in the constructor; the margins below begin at 0.7
        /// inch left and right and 0.75 inch top and bottom.
        /// </summary>
        private readonly PageSetup pageSetup = new PageSetup();
        private readonly PageMargins pageMargins = new PageMargins
        {
            Left = 0.7,
            Right = 0.7,
            Top = 0.75,
            Bottom = 0.75,
            Header = 0.3,
            Footer = 0.3,
        };

        public ExcelHeaderFooterBase Header
        {
            get;
        }

        public ExcelHeaderFooterBase Footer
        {
            get;
        }

        internal ExcelPageSetup(ExcelSheetWriter sheet)
        {
            this.sheet = sheet;
            pageSetup.PaperSize = 9U; // A4

            sheet.Worksheet.Append(pageMargins);
            sheet.Worksheet.Append(pageSetup);

            var headerFooter = new HeaderFooter();
            sheet.Worksheet.Append(headerFooter);

            Header = new ExcelHeader(headerFooter, pageMargins);
            Footer = new ExcelFooter(headerFooter, pageMargins);
        }

        public Orientation Orientation
        {
            get
            {
                // An unset orientation reads as Portrait. Both casts work through the underlying
                // numeric value, so Orientation members must line up with OrientationValues.
                var ori = pageSetup.Orientation;

                return ori != null
                     ? (Orientation)ori.Value
                     : Orientation.Portrait;
            }

            set => pageSetup.Orientation = (OrientationValues)value;
        }

        public double LeftMargin
        {
            // Inches are converted to centimetres: the default 0.7 inch reads as 0.7 × 2.54 =
            // 1.778 cm. The setter divides, so 2.54 cm is stored as 1.0 inch. The other three
            // margins work the same way.
            get => pageMargins.Left.Value * CmPerInch;
            set => pageMargins.Left = value / CmPerInch;
        }

        public double RightMargin
        {
            get => pageMargins.Right.Value * CmPerInch;
            set => pageMargins.Right = value / CmPerInch;
        }

        public double TopMargin
        {
            get => pageMargins.Top.Value * CmPerInch;
            set => pageMargins.Top = value / CmPerInch;
        }

        public double BottomMargin
        {
            get => pageMargins.Bottom.Value * CmPerInch;
            set => pageMargins.Bottom = value / CmPerInch;
        }

        public void SetPrintTitles(ExcelCellWriter startFromCell, ExcelCellWriter endToCell)
        {
            if (startFromCell == null)
                throw new ArgumentNullException(nameof(startFromCell));
            if (endToCell == null)
                throw new ArgumentNullException(nameof(endToCell));

            var sb = new StringBuilder();

            // A row range is added only when the start cell's RowIndex is above zero, and a column
            // range only when its ColumnIndex is above zero. Both indexes go to ExcelConvert
            // reduced by one. If both ranges are present they are joined by a comma, and if
            // neither is, no defined name is written.
            if (startFromCell.Row.RowIndex > 0)
                sb.Append(ExcelConvert.GetFixedRowReference(sheet.Name, startFromCell.Row.RowIndex - 1, endToCell.Row.RowIndex - 1));

            if (startFromCell.ColumnIndex > 0)
            {
                if (sb.Length > 0)
                    sb.Append(',');
                sb.Append(ExcelConvert.GetFixedColumnReference(sheet.Name, startFromCell.ColumnIndex - 1, endToCell.ColumnIndex - 1));
            }

            if (sb.Length > 0)
                sheet.SetDefinedName("_xlnm.Print_Titles", sb.ToString());
        }
    }
}
