/*
 * Tracks every constructed queue that has not been garbage collected in a static weak-reference
 * set, so TerminateAll can dispose them all. The constructor registers the instance and
 * Dispose(bool) unregisters it. TerminateAll iterates a snapshot, because each Dispose removes its
 * instance from the set during the loop.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using Jaltalia.Diagnostics;

namespace Jaltalia.Collections.Concurrent.Internal
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class ProducerConsumerQueueBase : IDisposable
  {
    protected ProducerConsumerQueueBase()
    {
      instances.Add(this);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      instances.Remove(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void TerminateAll()
    {
      foreach (var instance in instances.ToList())
      {
        instance.Dispose();
      }
    }

    static readonly WeakReferenceHashSet<IDisposable> instances = new WeakReferenceHashSet<IDisposable>();
  }
}
