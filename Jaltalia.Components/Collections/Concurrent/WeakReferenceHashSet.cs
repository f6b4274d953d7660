/*
 * Keeps objects through weak references, so being in the set doesn't keep them alive. Mutations
 * and lookups lock SyncRoot. With auto-cleanup, the public constructor's default, Add, Remove,
 * Contains and ToList first prune references whose targets were collected. Enumeration, CopyTo and
 * ToArray all go through ToList, so they work on a snapshot taken under the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Collections.Concurrent
{
  using Jaltalia.Internal;

  public sealed class WeakReferenceHashSet<T> : ICollection<T> where T : class
  {
    public WeakReferenceHashSet() : this(true)
    {
    }

    /// <summary>
    /// Passing false turns auto-cleanup off; dead references are then pruned only by Cleanup.
    /// </summary>
    internal WeakReferenceHashSet(bool shouldAutoCleanup)
    {
      this.shouldAutoCleanup = shouldAutoCleanup;
    }

    internal void Cleanup()
    {
      // Reading Count outside the lock just skips locking when the set is empty.
      if (Count > 0)
      {
        lock (SyncRoot)
        {
          // Remove the items that were already garbage collected
          items.RemoveWhere(item => !item.IsAlive);
        }
      }
    }

    /// <summary>
    /// Callers must already hold SyncRoot, since a HashSet must not be modified from several
    /// threads at once.
    /// </summary>
    private void CleanupCore()
    {
      // Remove the items that were already garbage collected
      items.RemoveWhere(item => !item.IsAlive);
    }

    public bool Add(T item)
    {
      if (item == null) {
        throw new ArgumentNullException(nameof(item));
      }
      lock (SyncRoot)
      {
        // Remove the items that were already garbage collected
        if (shouldAutoCleanup) {
          CleanupCore();
        }

        return items.Add(new WeakReference<T>(item));
      }
    }

    public bool Remove(T item)
    {
      if (item == null) {
        throw new ArgumentNullException(nameof(item));
      }
      lock (SyncRoot)
      {
        // Remove the items that were already garbage collected
        if (shouldAutoCleanup) {
          CleanupCore();
        }
        return items.Remove(new WeakReference<T>(item));
      }
    }

    void ICollection<T>.Add(T item)
    {
      Add(item);
    }

    public object SyncRoot { get; } = new object();

    public void Clear()
    {
      lock (SyncRoot)
      {
        items.Clear();
      }
    }

    public bool Contains(T item)
    {
      if (item == null) {
        throw new ArgumentNullException(nameof(item));
      }
      // An empty set answers false without locking or pruning.
      if (Count == 0) {
        return false;
      }

      lock (SyncRoot)
      {
        // Remove the items that were alread garbage collected
        if (shouldAutoCleanup) {
          CleanupCore();
        }
        return items.Contains(new WeakReference<T>(item));
      }
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
      // Copies live targets only, so fewer elements may be written than Count reports.
      ToList().CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Counts stored references, including those whose targets were collected but not yet pruned,
    /// and reads without locking.
    /// </summary>
    public int Count
    {
      get { return items.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    IEnumerable<T> GetItemsCore()
    {
      // A target can be collected between pruning and this read, so null targets are filtered out
      // here.
      return items.Select(item => item.Target).Where(target => target != null);
    }

    public T[] ToArray()
    {
      return ToList().ToArray();
    }

    public List<T> ToList()
    {
      lock (SyncRoot)
      {
        // Remove the items that were already garbage collected
        if (shouldAutoCleanup) {
          CleanupCore();
        }

        var result = new List<T>(items.Count);

        result.AddRange(GetItemsCore());
        return result;
      }
    }

    public IEnumerator<T> GetEnumerator()
    {
      return ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    readonly HashSet<WeakReference<T>> items = new HashSet<WeakReference<T>>();
    readonly bool shouldAutoCleanup;
  }
}
