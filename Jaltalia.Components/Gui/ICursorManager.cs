/*
 * Switches a container's cursor to a wait cursor and back again.
 */
namespace Jaltalia.Gui
{
    public interface ICursorManager
    {
        void SetWaitCursor(object container);
        void SetOriginalCursor(object container);
    }
}
