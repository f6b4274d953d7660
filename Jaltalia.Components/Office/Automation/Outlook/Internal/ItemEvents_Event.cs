namespace Jaltalia.Office.Automation.Outlook.Internal
{
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    [ComEventInterface(typeof(ItemEvents), typeof(ItemEvents))]
    [ComVisible(false)]
    [GeneratedCode("Microsoft.Office.Interop.Outlook", "16.0.4266.1001")]
    internal interface ItemEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }
}
