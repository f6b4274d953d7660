/*
 * Holds the client factory and connection-pool semaphore for one service interface. A non-generic
 * base registers every live manager so tests can reset them all or by interface. Initialize
 * installs a factory and a semaphore sized to its MaximumPoolSize. CreateWrapper then hands both
 * to each request operation, and CleanupInstance returns the manager to the uninitialized state.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Threading;

namespace Jaltalia.ServiceModel.Internal;

/// <summary>Cleanup methods that may be relevant for tests in applications. </summary>
#pragma warning disable CA1063 // Address CA1063: We have to declare this type public.
// ReSharper disable once ClassNeverInstantiated.Global
[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly")]
[EditorBrowsable(EditorBrowsableState.Never)]
[SuppressMessage("Style", "KR1013:Abstract classes should end with 'Base'.")]
public abstract class WcfManager : IDisposable
{
    /// <summary>
    /// Managers are added on construction and removed on Dispose; the default instances register on
    /// first use.
    /// </summary>
    private static readonly ConcurrentHashSet<WcfManager> allInstances = [];

    internal abstract bool Matches<TInterface>();

    internal abstract void CleanupInstance();

    internal WcfManager()
    {
        allInstances.TryAdd(this);
    }

    public void Dispose()
    {
        allInstances.TryRemove(this);

        CleanupInstance();

        GC.SuppressFinalize(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    // ReSharper disable once UnusedMember.Global
    public static void Cleanup()
    {
        foreach (var instance in allInstances)
        {
            instance.CleanupInstance();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void Cleanup<TServerInterface>()
        where TServerInterface : class
    {
        // Matches holds when the given interface is assignable from the manager's interface, so
        // cleaning a base interface also cleans managers of derived interfaces.
        foreach (var instance in allInstances.Where(instance => instance.Matches<TServerInterface>()))
        {
            instance.CleanupInstance();
        }
    }
}

internal sealed partial class WcfManager<TServerInterface> : WcfManager where TServerInterface : class
{
    internal static WcfManager<TServerInterface> DefaultInstance { get; } = new();

    private IWcfClientFactory<TServerInterface>? factory;
    private JaltaliaSemaphore? activeConnectionsSemaphore;

    /// <summary>
    /// Reads the semaphore's CurrentCount, and returns 0 while uninitialized.
    /// </summary>
    internal int ActiveConnectionsCount => activeConnectionsSemaphore?.CurrentCount ?? 0;
    internal int CreatedConnectionsCount { get; set; }

    internal WcfRequestOperation<TServerInterface> CreateWrapper(WcfSessionToken? sessionToken = null)
    {
        // Counts every wrapper requested, including ones whose pool wait or client creation then
        // fails.
        CreatedConnectionsCount++;
        return new WcfRequestOperation<TServerInterface>(Factory, ActiveConnectionsSemaphore, sessionToken ?? WcfSessionToken.Neutral);
    }

    private IWcfClientFactory<TServerInterface> Factory
    {
        get
        {
            EnsureInitialized();
            return factory!;
        }
    }

    private JaltaliaSemaphore ActiveConnectionsSemaphore
    {
        get
        {
            EnsureInitialized();
            return activeConnectionsSemaphore!;
        }
    }

    /// <summary>
    /// Only factory is tested. The attribute lets the compiler treat both fields as non-null, which
    /// holds because Initialize sets them together.
    /// </summary>
    [MemberNotNullWhen(true, nameof(factory), nameof(activeConnectionsSemaphore))]
    internal bool IsInitialized => factory is not null;

    internal int EndpointCount => factory?.EndpointCount ?? 0;

    internal void Initialize(IWcfClientFactory<TServerInterface> newFactory)
    {
        // The previous semaphore is disposed before the new one is assigned. A null factory throws
        // after cleanup and leaves the manager uninitialized.
        CleanupInstance();

        factory = newFactory ?? throw new ArgumentNullException(nameof(newFactory));
        activeConnectionsSemaphore = new JaltaliaSemaphore(newFactory.MaximumPoolSize);
    }

    internal sealed override void CleanupInstance()
    {
        factory = null;
        // Exchange hands the semaphore to exactly one caller, so concurrent cleanups dispose it at
        // most once.
        Interlocked.Exchange(ref activeConnectionsSemaphore, null)?.Dispose();
    }

    internal override bool Matches<TInterface>()
        => typeof(TInterface).IsAssignableFrom(typeof(TServerInterface));
}
