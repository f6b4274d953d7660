/*
 * Caps concurrent pool use with a SemaphoreSlim sized to maxSize. Enter waits for a free slot up
 * to the converted timeout; if none frees up, it throws TimeoutException with the millisecond
 * value in the message. It returns one shared wrapper whose Dispose releases a slot, so each
 * successful Enter must be matched by exactly one Dispose of its result.
 */
using System;
using System.Threading;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal sealed class PoolSemaphore : IPoolSemaphore
  {
    internal PoolSemaphore(int maxSize, TimeSpan? timeout)
    {
      // SemaphoreSlim starts with maxSize free slots; with zero, every Enter waits out the
      // timeout, and a negative size makes the constructor throw.
      semaphore = new SemaphoreSlim(maxSize);
      // Timeout in milliseconds. Null, zero, or anything above int.MaxValue, becomes int.MaxValue
      // (about 24.8 days). For example, 30 seconds becomes 30000.
      var localTimeout = timeout?.TotalMilliseconds > int.MaxValue || timeout == TimeSpan.Zero
        ? int.MaxValue
        : (int)(timeout?.TotalMilliseconds ?? int.MaxValue);
      wrapper = new SemaphoreWrapper(semaphore,localTimeout);
    }
    public IDisposable Enter()
    {
      return wrapper.Enter();
    }

    public void Dispose()
    {
      semaphore.Dispose();
    }

    readonly SemaphoreSlim semaphore;
    readonly SemaphoreWrapper wrapper;

    /// <summary>
    /// One instance is shared by every Enter call; it holds no per-caller state, so returning the
    /// same object to all callers works.
    /// </summary>
    private sealed class SemaphoreWrapper : IDisposable
    {
      private readonly SemaphoreSlim semaphore;
      private readonly int timeout;
      internal SemaphoreWrapper(SemaphoreSlim semaphore, int timeout)
      {
        this.semaphore = semaphore;
        this.timeout = timeout;
      }
      internal IDisposable Enter()
      {
        if (!semaphore.Wait(timeout))
        {
          throw new System.TimeoutException(JaltaliaErrors.PoolTimeoutExceeded.FormatWith(timeout));
        }
        return this;
      }

      public void Dispose()
      {
        semaphore.Release();
      }
    }
  }
}
