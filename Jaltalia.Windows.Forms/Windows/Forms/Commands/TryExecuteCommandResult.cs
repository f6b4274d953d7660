/*
 * Outcome of trying a command: disabled, canceled, or actually executed.
 */
namespace Jaltalia.Windows.Forms.Commands
{
    internal enum TryExecuteCommandResult
    {
        Disabled,
        Canceled,
        Executed
    }
}
