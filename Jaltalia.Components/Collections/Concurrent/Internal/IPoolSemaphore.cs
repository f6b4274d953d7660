/*
 * Defines a disposable pool gate whose Enter returns a handle to dispose.
 */
using System;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal interface IPoolSemaphore : IDisposable
  {
    IDisposable Enter();
  }
}
