using System.Reflection;
using Jaltalia.Runtime.InteropServices.Internal;

namespace Jaltalia.Runtime.InteropServices;

public sealed partial class SyncInvoker
{
    /// <summary>
    /// A client of the COM server object registered under the name (by default the application's name).
    /// </summary>
    public SyncInvoker(string? serverObjectName, bool useSimpleInvokeMember)
    {
        ServerObjectName = serverObjectName;
        fullServerObjectName = JaltaliaMoniker.GetFullDisplayName(serverObjectName ?? Diagnostics.EnvironmentHelper.ApplicationName, false);
        this.useSimpleInvokeMember = useSimpleInvokeMember;
        invokeMember = InvokeHelper.InvokeMember;
    }

    /// <summary>
    /// Finds the server object of any process in the running object table, waiting for it to appear
    /// when it is not there yet.
    /// </summary>
    private void LoadProxyDefault(bool force)
    {
        if (!force && proxyObject != null)
            return;

        proxyObject = null!;
        var registeredName = RunningObjectTable.GetRunningComObjectNames()
            .FirstOrDefault(name => name.TrimStart('!').StartsWith(fullServerObjectName, StringComparison.Ordinal));
        if (registeredName == null || !RunningObjectTable.TryGetRunningComObject(registeredName, out proxyObject))
        {
            LoadProxyFailed?.Invoke(this, EventArgs.Empty);
            WaitForRotEntry();
        }

        if (proxyObject == null)
            throw new InvalidOperationException(string.Format(ComponentErrors.CantConnectToApplication, ServerObjectName));

        FinishLoadProxy();
    }

    /// <summary>
    /// Finds the server object registered by the target process.
    /// </summary>
    private void LoadProxyForProcess()
    {
        if (process.HasExited)
            throw new InvalidOperationException(string.Format(ComponentErrors.ApplicationHasExited, ServerObjectName, process.ExitCode));

        if (proxyObject != null)
            return;

        if (!RunningObjectTable.TryGetRunningComObject("!" + JaltaliaMoniker.GetFullDisplayName(fullServerObjectName, process), out proxyObject))
            WaitForRotEntry();

        if (proxyObject == null)
            throw new InvalidOperationException(string.Format(ComponentErrors.CantConnectToApplication, ServerObjectName));

        FinishLoadProxy();
    }
}
