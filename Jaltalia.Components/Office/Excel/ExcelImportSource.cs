namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Defines the possible sources to import from, see <see cref="T:ExcelImportExportFactoryExtensions"/> for details.
    /// </summary>
    public enum ExcelImportSource
    {
        /// <summary>
        /// The input is a real Excel 97-2003 or 2007+ file.
        /// </summary>
        Excel,

        /// <summary>
        /// The input file format is unknown. The input is treated
        /// as CSV file with "\t" (tabulator) as cell divider.
        /// </summary>
        Text
    }
}
