/*
 * Holds one pooled item together with its owning pool and a usage flag. The constructor checks the
 * pool, creates the item from the initializer and marks the entry active, which stamps LastAccess
 * with the current UTC time. Each later activation stamps it again, while deactivation leaves it
 * unchanged. Disposing disposes the item and asks the pool to remove this entry.
 */
using System;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal sealed class PoolEntry<TPoolItem> : IDisposable where TPoolItem : class, IDisposable
  {
    // instance members

    internal PoolEntry(Pool<TPoolItem> pool, Func<TPoolItem> initializer)
    {
      this.pool = pool ?? throw new ArgumentNullException(nameof(pool));
      PoolItem = initializer.Invoke();

      Active = true;
    }

    internal TPoolItem PoolItem { get; }

    internal DateTime LastAccess { get; private set; }

    internal bool Active
    {
      get => active;

      set
      {
        if (value) {
          LastAccess = DateTime.UtcNow;
        }

        active = value;
      }
    }

    public override string ToString()
    {
      return $"{typeof(TPoolItem).Name} {{{PoolItem}}})";
    }

    public void Dispose()
    {
      PoolItem?.Dispose();

      pool.RemoveEntry(this);
    }

    // member variables
    readonly Pool<TPoolItem> pool;

    bool active;
  }
}
