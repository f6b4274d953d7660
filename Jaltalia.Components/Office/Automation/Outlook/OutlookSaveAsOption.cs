/*
 * Mirrors the interop OlSaveAsType values for saving an item. Each member carries the same number
 * as its OlSaveAsType counterpart, so casting converts directly. Unicode message is a member of
 * its own, apart from Message.
 */
namespace Jaltalia.Office.Automation.Outlook
{
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Enumerates the possible <see cref="T:OlSaveAsType"/> values for saving an Outlook item.
    /// </summary>
    public enum OutlookSaveAsOption
    {
        Text = OlSaveAsType.olTXT,
        RichText = OlSaveAsType.olRTF,
        Template = OlSaveAsType.olTemplate,
        Message = OlSaveAsType.olMSG,
        WordDocument = OlSaveAsType.olDoc,
        Html = OlSaveAsType.olHTML,
        VisitingCard = OlSaveAsType.olVCard,
        LegacyMeeting = OlSaveAsType.olVCal,
        Meeting = OlSaveAsType.olICal,
        UnicodeMessage = OlSaveAsType.olMSGUnicode,
        MimeHtml = OlSaveAsType.olMHTML
    }
}
