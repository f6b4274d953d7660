/*
 * Managed copy of the native OLECMD struct passed to QueryStatus.
 */
using System.Runtime.InteropServices;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true)]
    internal struct OLECMD
    {
#pragma warning disable IDE0044 // Add readonly modifier
        private int cmdID;

        private int cmdf;
#pragma warning restore IDE0044 // Add readonly modifier
    }
}
