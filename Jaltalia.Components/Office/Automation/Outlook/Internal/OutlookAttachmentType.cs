namespace Jaltalia.Office.Automation.Outlook.Internal;

/// <summary>
/// How Outlook adds an attachment (the values of the Outlook object model's OlAttachmentType).
/// </summary>
internal enum OutlookAttachmentType
{
    ByValue = 1,
    ByReference = 4,
    EmbeddedItem = 5,
    Ole = 6,
}
