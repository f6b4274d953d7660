namespace Jaltalia.Office.Automation.Word
{
    using System.Diagnostics.CodeAnalysis;

    using WordInternal = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Defines options when exporting a Word document to PDF/XPS (often referred to as Microsoft Formats).
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1008:EnumsShouldHaveZeroValue",
        Justification = "1:1 Office-API")]
    public enum WordExportFormatOption
    {
        /// <summary>
        /// Values are taken from WdExportFormat unchanged, so casting to the interop enum stays
        /// lossless.
        /// </summary>
        Pdf = WordInternal.WdExportFormat.wdExportFormatPDF,

        /// <summary>
        /// Xps is a proper name, hence the spelling warning is suppressed.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1704:IdentifiersShouldBeSpelledCorrectly",
            MessageId = "Xps",
            Justification = "Eigenbezeichnung -- keine Korrektur möglich")]
        Xps = WordInternal.WdExportFormat.wdExportFormatXPS
    }
}
