/*
 * Immutable record of one pending focus request: the container whose ActiveControl is set, the
 * control to focus, and whether to select all its text.
 */
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Internal;

internal sealed class FocusControlInfo
{
    public FocusControlInfo(ContainerControl containerControl, Control control, bool selectAll)
    {
        ContainerControl = containerControl;
        Control = control;
        SelectAll = selectAll;
    }

    internal ContainerControl ContainerControl { get; }

    internal Control Control { get; }

    internal bool SelectAll { get; }
}
