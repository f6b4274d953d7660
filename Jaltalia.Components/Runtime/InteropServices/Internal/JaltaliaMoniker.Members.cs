using System.Diagnostics;

namespace Jaltalia.Runtime.InteropServices.Internal;

public sealed partial class JaltaliaMoniker
{
    /// <summary>
    /// Registers the object in the running object table under its full display name.
    /// </summary>
    internal JaltaliaMoniker(string displayName, object item)
    {
        DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
        moniker = NativeMethods.CreateItemMoniker("!", FullDisplayName);
        registerIdentifier = RunningObjectTable.RegisterObject(item, moniker, RotFlags.KeepAlive | RotFlags.AllowAnyClient);
    }

    /// <summary>
    /// "Jaltalia:" + name + suffix, and with <paramref name="includeProcess"/> the name and id of the current process.
    /// </summary>
    internal static string GetFullDisplayName(string displayName, bool includeProcess)
    {
        var name = DisplayPrefix + displayName + DisplaySuffix;
        if (!includeProcess)
            return name;

        using var process = Process.GetCurrentProcess();
        return GetFullDisplayName(name, process);
    }

    internal static string GetFullDisplayName(string fullDisplayName, Process process)
        => fullDisplayName + " (" + process.ProcessName + ":" + process.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
}
