namespace Jaltalia.Office.Automation.Word
{
    using WordInternal = Microsoft.Office.Interop.Word;

    /// <summary>
    /// allows to specify a certain page range or to export the document as a whole.
    /// </summary>
    public enum WordExportRangeOption
    {
        /// <summary>
        /// Members are WdExportRange values; FromTo is the one that selects a page range.
        /// </summary>
        AllDocument = WordInternal.WdExportRange.wdExportAllDocument,
        Selection = WordInternal.WdExportRange.wdExportSelection,
        CurrentPage = WordInternal.WdExportRange.wdExportCurrentPage,
        FromTo = WordInternal.WdExportRange.wdExportFromTo
    }
}
