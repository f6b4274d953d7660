namespace Jaltalia.Office.Automation.Word
{
    using WordInternal = Microsoft.Office.Interop.Word;

    /// <summary>
    /// specifies how a Word document should be exported.
    /// </summary>
    public enum WordExportItemOption
    {
        /// <summary>
        /// Casting to WdExportItem yields the matching Word value without a lookup.
        /// </summary>
        DocumentWithMarkup = WordInternal.WdExportItem.wdExportDocumentWithMarkup,
        DocumentContent = WordInternal.WdExportItem.wdExportDocumentContent
    }
}
