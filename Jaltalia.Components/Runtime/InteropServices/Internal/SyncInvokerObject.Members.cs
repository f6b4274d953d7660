namespace Jaltalia.Runtime.InteropServices.Internal;

public sealed partial class SyncInvokerObject
{
    /// <summary>
    /// Runs the registered command with the given name (or the one named by the generic entry point).
    /// </summary>
    public object InvokeMethod(string methodName, params object[] parameters)
    {
        var invokeParameters = GetInvokeMethodParameters(methodName, parameters);
        return InvokeCommandCore(GetCommand(invokeParameters.MethodName), invokeParameters.Parameters);
    }

    /// <summary>
    /// Adds the command and publishes this object in the running object table.
    /// </summary>
    private void RegisterCommandCore(string commandName, ISyncInvokerCommand command)
    {
        if (!commands.TryAdd(commandName, command))
            throw new InvalidOperationException(string.Format(ComponentErrors.CommandAlreadyRegistered, commandName));

        lastChanged = DateTime.UtcNow;
        CreateMoniker();
    }

    /// <summary>
    /// Removes the command; without commands the object leaves the running object table.
    /// </summary>
    internal void UnregisterCommand(string commandName)
    {
        if (!commands.TryRemove(commandName, out _))
            return;

        lastChanged = DateTime.UtcNow;
        if (commands.IsEmpty)
            DisposeMoniker();
    }
}
