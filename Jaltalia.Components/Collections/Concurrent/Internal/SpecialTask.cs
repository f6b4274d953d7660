/*
 * Pairs a special queue request with the handle the worker sets once it has handled that request.
 */
using System.Threading;

namespace Jaltalia.Collections.Concurrent.Internal
{
  internal sealed class SpecialTask
  {
    internal SpecialTask(ProducerConsumerQueueTask task, EventWaitHandle waitHandle)
    {
      Task = task;
      WaitHandle = waitHandle;
    }

    internal ProducerConsumerQueueTask Task { get; }
    internal EventWaitHandle WaitHandle { get; }
  }
}
