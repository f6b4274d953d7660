/*
 * Base for a bounded queue drained by one dedicated low-priority background thread. Producers call
 * Enqueue. The worker loops: it calls the subclass's WorkCore, then handles queued special tasks
 * (flush or stop), then waits on WaitHandle for up to waitForWorkInterval. Flush and Dispose queue
 * a special task, wake the worker, and block for up to ten seconds until the worker signals it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Jaltalia.Diagnostics;

namespace Jaltalia.Collections.Concurrent.Internal
{
  public abstract class ProducerConsumerQueueBase<T> : ProducerConsumerQueueBase
  {
    // instance members

    protected ProducerConsumerQueueBase(int maximumQueueSize, TimeSpan waitForWorkInterval)
    {
      // Sizes of zero or one are rejected, so a bounded queue holds at least two items.
      if (maximumQueueSize <= 1)
      {
        throw new System.ArgumentOutOfRangeException(nameof(maximumQueueSize));
      }

      workerName = TypeDisplayHelper.GetShortTypeNameWithParameters(GetType()) + ".Worker";
      Logger = new JaltaliaLog(workerName);

      this.maximumQueueSize = maximumQueueSize;
      hasLimitedSize = maximumQueueSize < Int32.MaxValue;

      this.waitForWorkInterval = waitForWorkInterval;
      
      // The thread is created but not started, so nothing drains the queue until a subclass calls
      // StartWorker; as a background thread it won't keep the process alive.
      Worker = new Thread(Work)
      {
        IsBackground = true,
        Name = workerName,
        Priority = ThreadPriority.Lowest
      };
    }

    // instance properties

    readonly ConcurrentQueue<SpecialTask> specialTasks = new ConcurrentQueue<SpecialTask>();
    protected ConcurrentQueue<T> Tasks { get; } = new ConcurrentQueue<T>();
    protected EventWaitHandle WaitHandle { get; } = new AutoResetEvent(false);
    protected EventWaitHandle FailureHandle { get; } = new AutoResetEvent(false);
    protected JaltaliaLog Logger { get; }

    internal int Count => Tasks.Count;

    internal Thread Worker { get; }

    // instance methods

    protected void StartWorker()
    {
      Worker.Start();
    }

    protected abstract void WorkCore();

    public virtual void Enqueue(T task)
    {
      // When the queue is full, the oldest item is dropped to make room; with a maximum of 3 and
      // a, b, c queued, enqueuing d leaves b, c, d.
      if (hasLimitedSize && Tasks.Count >= maximumQueueSize)
      {
        Tasks.TryDequeue(out var _);
      }

      Tasks.Enqueue(task);
    }

    void Work()
    {
      while (true)
      {
        WorkCore();
        // WorkCore runs again before each special task is signalled, so work queued before a Flush
        // gets one more pass before the caller is released.
        while (specialTasks.TryDequeue(out var task))
        {
          WorkCore();

          // The requester disposes its handle once its ten-second wait ends, so a late signal may
          // find the handle closed.
          if (task.WaitHandle.SafeWaitHandle.IsClosed == false)
          {
            try
            {
              task.WaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
              // The waiter disposed its handle after the check above; nobody is waiting any more.
            }
          }
          if (task.Task == ProducerConsumerQueueTask.StopWorker)
          {
            return;
          }
        }

        WaitForWork();
      }
    }

    void WaitForWork()
    {
      if (specialTasks.IsEmpty)
      {
        WaitHandle.WaitOne(waitForWorkInterval);
      }
    }

    public void Flush()
    {
      TryWaitForSpecialTask(ProducerConsumerQueueTask.Flush);
    }

    bool TryWaitForSpecialTask(ProducerConsumerQueueTask taskType)
    {
      using (var waitHandle = new ManualResetEvent(false))
      {
        var specialTask = new SpecialTask(taskType, waitHandle);
        QueueSpecialTask(specialTask);

        return waitHandle.WaitOne(WorkerResponseTimeout);
      }
    }

    void QueueSpecialTask(SpecialTask specialTask)
    {
      specialTasks.Enqueue(specialTask);
      WaitHandle.Set();

      FailureHandle.Set();
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      // WaitHandle is closed only after the worker confirmed it stopped, because a running worker
      // still waits on it.
      if (disposing && TryWaitForSpecialTask(ProducerConsumerQueueTask.StopWorker))
      {
        WaitHandle.Close();
      }
    }

    static readonly TimeSpan WorkerResponseTimeout = TimeSpan.FromSeconds(10);

    readonly int maximumQueueSize;
    readonly bool hasLimitedSize;

    readonly TimeSpan waitForWorkInterval;
    readonly string workerName;
  }
}
