/*
 * Dispatch interface exposed to COM so clients can call a method by name. InvokeMethod is fixed at
 * dispatch ID 100, and params lets managed callers list arguments inline.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("6A4E5AE4-5CDB-40E2-9438-B1CC36ED6EE4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISyncInvokerObject
    {
        [ComVisible(true)]
        [DispId(100)]
        object InvokeMethod(string methodName, params object[] parameters);
    }
}
