namespace Jaltalia.Office.Automation.Word
{
    using WordInternal = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Allows exported PDF documents to be optimized for quality (default, nice for print) or optimized for file size (smaller, perfect for distribution per e-mail and internet).
    /// </summary>
    public enum WordExportOptimizeForOption
    {
        /// <summary>
        /// Both values come from WdExportOptimizeFor, so a direct cast to the interop type is
        /// valid.
        /// </summary>
        Screen = WordInternal.WdExportOptimizeFor.wdExportOptimizeForOnScreen,

        Print = WordInternal.WdExportOptimizeFor.wdExportOptimizeForPrint
    }
}
