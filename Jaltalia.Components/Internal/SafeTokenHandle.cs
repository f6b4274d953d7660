using System;
using Microsoft.Win32.SafeHandles;

namespace Jaltalia.Internal
{
    /// <summary>
    /// Represents a wrapper class around a Windows memory token handle. 
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Interop marshalling uses this constructor. The handle is owned, so it is
        /// closed on release.
        /// </summary>
        public SafeTokenHandle()
            : base(true)
        { }

        /// <summary>
        /// Owns the handle, so CloseHandle runs when the handle is released.
        /// </summary>
        internal SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
