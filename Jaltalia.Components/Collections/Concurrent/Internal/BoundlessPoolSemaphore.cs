/*
 * Provides a pool gate that never blocks: Enter returns the gate itself, and disposing does
 * nothing.
 */
using System;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal sealed class BoundlessPoolSemaphore : IPoolSemaphore
  {
    public IDisposable Enter()
    {
      return this;
    }

    public void Dispose()
    {
    }
  }
}
