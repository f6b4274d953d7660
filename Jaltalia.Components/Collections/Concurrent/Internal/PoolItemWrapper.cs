/*
 * Hands out a pooled entry's item for one use. Disposing marks the entry inactive and drops the
 * reference, so a second Dispose does nothing and reading PoolItem afterwards throws
 * ObjectDisposedException.
 */
using System;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal sealed class PoolItemWrapper<TPoolItem> : IDisposable where TPoolItem : class, IDisposable
  {
    // instance members

    internal PoolItemWrapper(PoolEntry<TPoolItem> entry)
    {
      this.entry = entry;
    }

    internal TPoolItem PoolItem
    {
      get
      {
        if (entry == null)
        {
          throw new ObjectDisposedException(Diagnostics.TypeDisplayHelper.GetTypeName(typeof(PoolItemWrapper<TPoolItem>), false, true));
        }
        return entry.PoolItem;
      }
    }

    public void Dispose()
    {
      if (entry == null)
      {
        return;
      }

      entry.Active = false;
      entry = null;
    }

    // member variables

    PoolEntry<TPoolItem> entry;
  }
}
