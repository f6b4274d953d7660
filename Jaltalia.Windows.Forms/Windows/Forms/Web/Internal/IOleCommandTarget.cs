using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    /// <summary>
    /// <para>Enables a component object to dispatch commands to an object. Use this
    /// interface for upward delegation; whereby other objects can dispatch commands
    /// to the parent of a compound document while viewing that document. Through this
    /// interface, transactions such as opening and closing files, emailing or routing
    /// documents and updating status bars in the frame window can also be performed.</para>
    /// <para>
    /// Supported beginning with Windows 98 and Windows NT 4.0.
    /// </para>
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("b722bccb-4e68-101b-a2bc-00aa00404770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // native API
    internal interface IOleCommandTarget
    {
        // native API
        /// <remarks>
        /// This method enables a component object to tell its client whether a given
        /// command is available or unavailable. This method cannot cause a document
        /// to be edited, opened, or printed. It is merely informational and indicates
        /// for a given command whether such an action would be allowed.
        /// </remarks>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        // native API
        int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] OLECMD[] prgCmds, ref IntPtr pCmdText);

        // native API
        /// <remarks>
        /// Executes the specified command.
        /// </remarks>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        // native API
        int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdExecOpt, ref object pvaIn, ref object pvaOut);
    }
}
