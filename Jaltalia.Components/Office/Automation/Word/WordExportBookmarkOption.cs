/*
 * Public mirror of the interop WdExportCreateBookmarks values for export bookmarks. Each member
 * equals its Word counterpart numerically, so a cast converts between them.
 */
namespace Jaltalia.Office.Automation.Word
{
    using WordInternal = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Defines options for Word bookmark exports.
    /// </summary>
    public enum WordExportBookmarkOption
    {
        CreateHeadingBookmarks = WordInternal.WdExportCreateBookmarks.wdExportCreateHeadingBookmarks,
        CreateNoBookmarks = WordInternal.WdExportCreateBookmarks.wdExportCreateNoBookmarks,
        CreateWordBookmarks = WordInternal.WdExportCreateBookmarks.wdExportCreateWordBookmarks
    }
}
