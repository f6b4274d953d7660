/*
 * Ties one DataContext to the view models that use it and shuts it down for all of them at once.
 * The context is created on first read unless one is passed in. Once set, it is registered in a
 * static cache by its Identifier, so TryGet can find the manager from the context alone. Disposal
 * notifies every bound view model before and after the context is detached, then disposes the
 * context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Annotations;
using Jaltalia.Collections.Concurrent;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.Windows.Forms.Internal;

internal sealed class DataContextManager : IDisposable
{
    /// <summary>
    /// Static lookup from DataContext.Identifier to its manager; an entry is added when the context
    /// is assigned and removed on disposal.
    /// </summary>
    private static readonly WeakReferenceCache<int, DataContextManager> all = new();

    private DataContext dataContext;
    private ViewModelBase owner;
    private bool disposed;
    private readonly HashSet<ViewModelBase> boundViewModels = new();

    internal DataContextManager(ViewModelBase owner, DataContext dataContext = null)
    {
        this.owner = owner;

        if (dataContext is not null)
            DataContext = dataContext;

        boundViewModels.Add(owner);
    }

    internal static bool TryGet(DataContext context, [NotNullWhen(true), MaybeNullWhen(false)] out DataContextManager manager)
    {
        return all.TryGetValue(context.Identifier, out manager);
    }

    internal DataContext DataContext
    {
        get
        {
            // After disposal this stays null instead of creating a fresh context.
            if (dataContext is null && !disposed)
            {
                DataContext = new DataContext();
            }
            return dataContext;
        }
        private set
        {
            if (dataContext == value)
                return;

            // A context can be assigned only once; assigning a second, different one throws.
            if (dataContext is not null)
                throw new ReadOnlyException();

            dataContext = value;
            all.TryAdd(dataContext.Identifier, this);
        }
    }

    internal ViewModelBase Owner
    {
        get { return owner; }
        set
        {
            if (owner == value)
                return;

            // A replaced owner is not removed from the set, so it then shows up in
            // DependentViewModels.
            owner = value;
            if (owner is not null)
                boundViewModels.Add(owner);
        }
    }

    internal IEnumerable<ViewModelBase> DependentViewModels
    {
        get
        {
            return boundViewModels
                .Where(viewModel => viewModel != owner);
        }
    }

    internal bool HasDataContext => dataContext is not null;

    /// <summary>
    /// HasDataContext is checked first so asking for changes never creates a context through the
    /// getter.
    /// </summary>
    internal bool HasChanges => HasDataContext && DataContext.HasChanges;

    private void DisposeDataContext()
    {
        if (dataContext is null || disposed) return;

        var context = dataContext;

        // Snapshot, so handlers may subscribe or unsubscribe while being notified; if a
        // ContextDisposing handler throws, nothing below runs and the manager stays usable.
        var viewmodels = boundViewModels.ToList();
        viewmodels.ForEach(viewModel => viewModel.ContextDisposing());

        // Detached before ContextDisposed so TryGet and the DataContext getter no longer hand out
        // the context being disposed.
        disposed = true;
        all.TryRemove(context.Identifier);
        dataContext = null;

        try
        {
            viewmodels.ForEach(viewmodel => viewmodel.ContextDisposed());
            boundViewModels.Clear();
        }
        finally
        {
            // Runs even if a ContextDisposed handler throws.
            context.Dispose();
        }
    }

    internal void SubscribeDisposeEvents(ViewModelBase consumer)
    {
        boundViewModels.Add(consumer);
    }

    internal void UnsubscribeDisposeEvents(ViewModelBase consumer)
    {
        boundViewModels.Remove(consumer);
    }

    #region IDisposable Members

    public void Dispose()
    {
        DisposeDataContext();
    }
    #endregion
}
