/*
 * Win32 hook type ids; only the mouse hook is declared.
 */
namespace Jaltalia.Windows.Forms.Runtime.InteropServices.Internal
{
    internal enum HookType
    {
        WH_MOUSE = 7
    }
}
