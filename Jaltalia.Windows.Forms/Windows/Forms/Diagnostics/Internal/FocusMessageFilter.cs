/*
 * A message filter that checks, before each message is dispatched, which window Windows reports as
 * focused. When that handle differs from the last one seen, it reports the focus change to
 * FormMonitoringRecord.
 */
using System;
using System.Windows.Forms;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;

namespace Jaltalia.Windows.Forms.Diagnostics.Internal
{
    internal sealed class FocusMessageFilter : IMessageFilter
    {
        private IntPtr recentHandle;

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            var handle = NativeMethods.GetFocus();
            if (handle != IntPtr.Zero && handle != recentHandle)
            {
                recentHandle = handle;
                var control = Control.FromHandle(handle);
                if (control != null)
                    FormMonitoringRecord.FocusChanged(control);
            }

            // Returning false lets every message go on to normal dispatch.
            return false;
        }
    }
}
