/*
 * Mirrors the interop OlItemType values as a public enum. Each member is assigned its OlItemType
 * counterpart's number, so a plain cast converts a value either way without a lookup table, and
 * the two mobile members map the SMS and MMS item types.
 */
namespace Jaltalia.Office.Automation.Outlook
{
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Enumerates the possible <see cref="T:OlItemType"/> values for Outlook items.
    /// </summary>
    //// http://msdn.microsoft.com/en-us/library/office/aa219371(v=office.11).aspx
    public enum OutlookItemType
    {
        Mail = OlItemType.olMailItem,
        Appointment = OlItemType.olAppointmentItem,
        Contact = OlItemType.olContactItem,
        Task = OlItemType.olTaskItem,
        Journal = OlItemType.olJournalItem,
        Note = OlItemType.olNoteItem,
        Post = OlItemType.olPostItem,
        DistributionList = OlItemType.olDistributionListItem,
        MobileSms = OlItemType.olMobileItemSMS,
        MobileMms = OlItemType.olMobileItemMMS,
    }
}
