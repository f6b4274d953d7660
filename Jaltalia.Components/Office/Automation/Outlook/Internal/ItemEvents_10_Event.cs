namespace Jaltalia.Office.Automation.Outlook.Internal
{
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    [ComEventInterface(typeof(ItemEvents_10), typeof(ItemEvents_10))]
    [GeneratedCode("Microsoft.Office.Interop.Outlook", "16.0.4266.1001")]
    [ComVisible(false)]
    internal interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;

        event ItemEvents_10_CloseEventHandler Close;
    }
}
