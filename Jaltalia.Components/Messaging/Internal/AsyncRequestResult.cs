/*
 * Wraps the Task of one request so callers can await it, block on it with a timeout, or inspect
 * its fault and cancel state. The cancellation token is taken from the request once, at
 * construction. A lock-guarded RequestExecuted flag decides in OnCompleted whether a continuation
 * is registered on the task or run at once. Finish waits up to maxTaskWaitTime and then rethrows
 * through TryThrowException. This class never assigns Task and never sets RequestExecuted to true;
 * both come from outside it.
 */
using Jaltalia.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Style", "KR1013:Abstract classes should end with 'Base'.")]
    public abstract class AsyncRequestResult
    {
        /// <summary>
        /// Upper bound used by Finish; a request still running after 60 seconds makes Finish throw
        /// TimeoutException.
        /// </summary>
        private static readonly TimeSpan maxTaskWaitTime = TimeSpan.FromSeconds(60);

        private bool requestExecuted;
        private readonly object requestExecutedLock = new object();
        [SuppressMessage("Style", "KR1017:JaltaliaLog fields should be static and readonly.")]
        private JaltaliaLog logger;
        private bool continueOnCapturedContext = true;

        internal Task Task { get; set; }

        protected CancellationToken CancellationToken { get; }

        /// <summary>
        /// Unwraps the AggregateException to its first inner exception, falls back to the aggregate
        /// itself, and is null when there is no task or no fault.
        /// </summary>
        public Exception Exception => Task?.Exception?.InnerException ?? Task?.Exception;

        public bool IsCanceled => Task?.IsCanceled ?? false;

        protected bool RequestExecuted
        {
            get
            {
                lock (requestExecutedLock)
                    return requestExecuted;
            }

            set
            {
                lock (requestExecutedLock)
                    requestExecuted = value;
            }
        }

        /// <summary>
        /// Created on first use and named by ToString() at that moment, so a derived ToString
        /// decides the log name.
        /// </summary>
        protected JaltaliaLog Logger => logger ?? (logger = new JaltaliaLog(ToString()));

        internal AsyncRequestResult(IRequestBase request) => CancellationToken = request.CancellationToken();

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnCompleted(Action continuation)
        {
            bool isCompletedCached;
            // Reading the flag and registering on the task happen under the same lock as the
            // RequestExecuted setter, so a concurrent write cannot land between the check and the
            // registration.
            lock (requestExecutedLock)
            {
                isCompletedCached = requestExecuted;

                if (!isCompletedCached)
                    Task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().OnCompleted(continuation);
            }

            // Runs inline outside the lock, so caller code never executes while the lock is held.
            if (isCompletedCached && continuation != null)
                continuation();
        }

        /// <summary>
        /// Only affects continuations registered by later OnCompleted calls; ones already
        /// registered keep the earlier setting.
        /// </summary>
        protected void ConfigureAwaitCore(bool continueOnCapturedContext) => this.continueOnCapturedContext = continueOnCapturedContext;

        /// <summary>
        /// Rethrows only for finished tasks: GetResult rethrows the original fault, throws
        /// TaskCanceledException for a canceled task and returns for a successful one. A task that
        /// is still running returns without waiting.
        /// </summary>
        protected void TryThrowException()
        {
            if (Task == null)
                return;

            switch (Task.Status)
            {
                case TaskStatus.Faulted:
                case TaskStatus.Canceled:
                case TaskStatus.RanToCompletion:
                    Task.GetAwaiter().GetResult();
                    break;

                default: break;
            }
        }

        /// <summary>
        /// A missing task counts as finished, so WaitFor returns true when Task is null.
        /// </summary>
        private static bool WaitForCore(Task task, TimeSpan timeout) => task == null || task.Finish(timeout);

        public virtual bool WaitFor(TimeSpan timeout) => WaitForCore(Task, timeout);

        /// <summary>
        /// Blocks until the request has run, at most maxTaskWaitTime, and rethrows its failure.
        /// </summary>
        public virtual void Finish()
        {
            // The wait must succeed first; on timeout the task's fault is never inspected.
            if (!WaitFor(maxTaskWaitTime))
                throw new TimeoutException();

            TryThrowException();
        }

        [SuppressMessage("Design", "CA1065:Do not raise exceptions in unexpected locations")]
        public bool IsCompleted
        {
            get
            {
                // Results whose CanWait is false refuse the query instead of reporting a value.
                if (!CanWait)
                    throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportCallbacks);

                return RequestExecuted;
            }
        }

        /// <summary>
        /// A canceled task carries no Exception, so a canceled request reports IsFaulted false and
        /// IsCanceled true.
        /// </summary>
        public bool IsFaulted => Task?.Exception != null;
        public abstract bool CanWait { get; }
    }
}
