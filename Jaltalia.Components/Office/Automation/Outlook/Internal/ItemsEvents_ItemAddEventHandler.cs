namespace Jaltalia.Office.Automation.Outlook.Internal
{
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.Office.Interop.Outlook", "16.0.4266.1001")]
    internal delegate void ItemsEvents_ItemAddEventHandler(object item);
}
