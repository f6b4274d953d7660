namespace Jaltalia.Office.Automation.Outlook.Internal
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [GeneratedCode("Microsoft.Office.Interop.Outlook", "16.0.4266.1001")]
    [Guid("0006302B-0000-0000-C000-000000000046")]
    internal interface ItemEvents_10
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61444)]
        void Close(ref bool cancel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61445)]
        void Send(ref bool cancel);
    }
}
