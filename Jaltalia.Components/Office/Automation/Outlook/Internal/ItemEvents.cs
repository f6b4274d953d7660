namespace Jaltalia.Office.Automation.Outlook.Internal
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport]
    [GeneratedCode("Microsoft.Office.Interop.Outlook", "16.0.4266.1001")]
    [Guid("00063077-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface ItemEvents
    {
        [DispId(61441)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ItemAdd(object item);
    }
}
