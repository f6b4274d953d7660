// Stands in for the enum constants of Microsoft.Office.Interop.Word and Microsoft.Office.Interop.Outlook
// that the Office automation code names; values as the Office object model documents them.
namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17, wdExportFormatXPS = 18 }

    public enum WdExportRange { wdExportAllDocument = 0, wdExportSelection = 1, wdExportCurrentPage = 2, wdExportFromTo = 3 }

    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0, wdExportOptimizeForOnScreen = 1 }

    public enum WdExportItem { wdExportDocumentContent = 0, wdExportDocumentWithMarkup = 7 }

    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0, wdExportCreateHeadingBookmarks = 1, wdExportCreateWordBookmarks = 2 }
}

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5,
        olPostItem = 6, olDistributionListItem = 7, olMobileItemSMS = 11, olMobileItemMMS = 12,
    }

    public enum OlSaveAsType
    {
        olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7, olICal = 8,
        olMSGUnicode = 9, olMHTML = 10,
    }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
}
