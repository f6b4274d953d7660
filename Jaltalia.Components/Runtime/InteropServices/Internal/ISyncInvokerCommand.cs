/*
 * Executable command with parameters; it reports whether it returns a result and is enabled.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    public interface ISyncInvokerCommand
    {
        object Execute(params object[] parameters);

        bool ReturnsResult { get; }

        bool Enabled { get; }
    }
}
