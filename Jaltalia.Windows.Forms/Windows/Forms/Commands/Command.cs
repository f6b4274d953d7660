/*
 * Sealed command adding nothing to ExplicitPermissionCommandBase, hidden from the toolbox.
 */
using System.ComponentModel;

namespace Jaltalia.Windows.Forms.Commands
{
    [ToolboxItem(false)]
    public sealed class Command : ExplicitPermissionCommandBase
    {
        public Command()
            : base()
        {
        }
    }
}
