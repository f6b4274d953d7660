/*
 * Two-way choice, Close or Cancel, when closing all windows.
 */
namespace Jaltalia.ComponentModel.Internal
{
    internal enum CloseAllWindowsDecision
    {
        Close,
        Cancel
    }
}
