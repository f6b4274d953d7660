using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Jaltalia.Office.Automation.Internal;

public abstract partial class OfficeApplication<TApplication>
{
    /// <summary>
    /// The COM class registered for the ProgID; null where the application is not installed or COM
    /// is not available.
    /// </summary>
    private static readonly Lazy<Type?> applicationType = new(GetApplicationType);

    /// <summary>
    /// The application's short name, "Excel" for ExcelApplication.
    /// </summary>
    private static string ApplicationName => typeof(TApplication).Name.Replace("Application", string.Empty);

    /// <summary>
    /// The ProgID, "Excel.Application" for ExcelApplication.
    /// </summary>
    protected static string ApplicationTypeName => ApplicationName + ".Application";

    private static Type? GetApplicationType()
    {
        try
        {
            return Type.GetTypeFromProgID(ApplicationTypeName, false);
        }
        catch (Exception exception) when (exception is NotImplementedException or PlatformNotSupportedException or COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// Starts the application's program without waiting for it.
    /// </summary>
    protected static void StartProcess()
    {
        using var process = Process.Start(new ProcessStartInfo(ApplicationName.ToLowerInvariant() + ".exe") { UseShellExecute = true });
    }
}
