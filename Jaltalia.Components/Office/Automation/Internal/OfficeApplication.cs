/*
 * Base for Office automation wrappers that get a COM application object lazily and release it on
 * disposal. The Application property builds the wrapper on first use through
 * GetOrCreateApplication. That method attaches to a running instance unless ForceNewInstance is
 * set, and creates a new one when attaching fails. TApplication is the deriving type itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Jaltalia.Runtime.InteropServices.Internal;

namespace Jaltalia.Office.Automation.Internal;

[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly")]
[SuppressMessage("Style", "KR1013:Abstract classes should end with 'Base'.")]
public abstract partial class OfficeApplication<TApplication> : IDisposable where TApplication : OfficeApplication<TApplication>
{
    /// <summary>
    /// Stays null until Instance is first read, so Dispose releases nothing if the object was never
    /// used.
    /// </summary>
    private ComWrapper<object>? application;

    protected bool ForceNewInstance { get; }

    internal OfficeApplication() : this(false) {}

    internal OfficeApplication(bool forceNewInstance) => ForceNewInstance = forceNewInstance;

    [SuppressMessage("Design", "CA1000:Do not declare static members on generic types")]
    public static bool IsAvailable => applicationType.Value is not null;

    private ComWrapper<object> Application
    {
        get
        {
            if (application is null)
            {
                application = new ComWrapper<object>(GetOrCreateApplication(), null);
                application.AllowSetForegroundWindow();
            }

            return application;
        }
    }

    internal virtual object GetOrCreateApplication()
    {
        if (ForceNewInstance)
        {
            return Activator.CreateInstance(applicationType.Value)!;
        }

        // GetActiveObject throws COMException when no running instance is registered, so that case
        // falls through to creating one.
        try
        {
            return Marshal.GetActiveObject(ApplicationTypeName)!;
        }
        catch (COMException)
        {
            return Activator.CreateInstance(applicationType.Value)!;
        }
    }

    public dynamic Instance => Application.Instance;

    public void Dispose()
    {
        application?.Dispose();
        GC.SuppressFinalize(this);
    }
}
