/*
 * Lists the special requests a queue's worker thread handles besides normal work.
 */
namespace Jaltalia.Collections.Concurrent.Internal
{
  internal enum ProducerConsumerQueueTask
  {
    Flush,
    StopWorker,
  }
}
