/*
 * Win32 and OLE entry points for the running object table, item monikers, bind contexts,
 * foreground permission and top-level window lookup.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
    internal static class NativeMethods
    {
        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception and returns the moniker
        /// directly; the System32 search path keeps the DLL from loading out of other folders.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        internal static extern IMoniker CreateItemMoniker(string delimiter, string displayName);

        /// <summary>
        /// The reserved argument must be zero; this call and CreateBindCtx throw on failure because
        /// PreserveSig is false.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        internal static extern IRunningObjectTable GetRunningObjectTable(uint reserved);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        internal static extern IBindCtx CreateBindCtx(uint reserved);

        /// <summary>
        /// PreserveSig stays at its default, so the HRESULT comes back as an int that the caller
        /// must check.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern int CoAllowSetForegroundWindow(
            [MarshalAs(UnmanagedType.IUnknown)] object proxy,
            nint reserved);

        /// <summary>
        /// Returns zero when no window matches; SetLastError lets the caller then read the Win32
        /// error code.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern nint FindWindow(string lpClassName, string lpWindowName);
    }
}
