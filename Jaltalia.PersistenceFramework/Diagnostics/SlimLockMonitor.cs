/*
 * Counts per thread how many slim locks the thread holds. Actions queued while any lock is held
 * are postponed until the thread's count drops back to zero. The shared monitor instance is
 * created on first use: the debug variant when info logging is on, otherwise the release variant.
 * The debug variant also records which thread holds which lock, so a lock timeout can be logged
 * with the owned locks and the blocking thread's locks and stack.
 */
namespace Jaltalia.PersistenceFramework.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Jaltalia.Diagnostics;
    using Internal;

    internal abstract class SlimLockMonitor
    {
        /// <summary>
        /// ThreadStatic gives each thread its own count, starting at zero.
        /// </summary>
        [ThreadStatic]
        private static int lockCount;

        /// <summary>
        /// Per thread, a multicast delegate of postponed actions.
        /// </summary>
        [ThreadStatic]
        private static Action delayedActions;

        private static SlimLockMonitor monitor;

        /// <summary>
        /// The private constructor limits subclasses to the nested types below.
        /// </summary>
        private SlimLockMonitor()
        {
        }

        internal static bool HasLocks => lockCount != 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static SlimLockMonitor Monitor => LazyInitializer.EnsureInitialized(ref monitor, CreateMonitor);

        private static SlimLockMonitor CreateMonitor()
        {
            if (JaltaliaLog<SlimLockHelper>.Log.IsInfoEnabled)
                return new DebugSlimLockMonitor();
            
            return  new ReleaseSlimLockMonitor();
        }

        internal static void Reset()
        {
            monitor = null;
        }

        internal static string GetStateString(ISlimLockProvider provider, SlimLockState state)
        {
            return $"{state}[{provider.Name}]";
        }

        internal static void EnqueueAction(Action action)
        {
            // With no lock held, the action runs right away on the calling thread; otherwise it is
            // combined into this thread's delegate.
            if (lockCount == 0)
            {
                action();
            }
            else
                delayedActions += action;
        }

        internal virtual void LockEntered(SlimLockHelper helper)
        {
            lockCount++;
        }

        internal virtual void LockLeft(SlimLockHelper helper)
        {
            // Each LockEntered must be balanced by a LockLeft, because the actions run only when
            // the count returns to zero.
            if (--lockCount != 0)
                return;

            // The delegate is taken and cleared before it is invoked, so each postponed action
            // runs once.
            Interlocked.Exchange(ref delayedActions, null)?.Invoke();
        }

        internal static void LockDurationExceeded(SlimLockHelper helper, TimeSpan duration)
        {
            // keine Exception werfen, da es nicht von den Locking User verarbeitet wird.
            var message = LogMessages.ExecutionDurationWarning.FormatWith("EnterLock", helper,
                                        SlimLockHelper.Timeout, duration, string.Empty);
            message += Environment.NewLine;
            // Skipping two frames leaves out this method and its caller.
            message += new StackTrace(2, true)?.ToString();
            JaltaliaLog<SlimLockHelper>.Log.Warn(message);
        }

        internal abstract void LockTimeoutOccured(ISlimLockProvider provider, Exception e);

        private sealed class DebugSlimLockMonitor: SlimLockMonitor
        {
            /// <summary>
            /// Shared by all threads; maps each held lock helper to the thread that entered it.
            /// </summary>
            private static readonly ConcurrentDictionary<SlimLockHelper, Thread>
                lockInfos = new ConcurrentDictionary<SlimLockHelper, Thread>();

            internal sealed override void LockEntered(SlimLockHelper helper)
            {
                base.LockEntered(helper);
                lockInfos.TryAdd(helper, Thread.CurrentThread);
            }

            internal sealed override void LockLeft(SlimLockHelper helper)
            {
                // The ownership record is removed before the base call runs any postponed actions.
                lockInfos.TryRemove(helper, out _);
                base.LockLeft(helper);
            }

            internal sealed override void LockTimeoutOccured(ISlimLockProvider provider, Exception e)
            {
                // A snapshot keeps the report consistent while other threads keep changing the
                // dictionary.
                var locks = lockInfos.ToList();
                // The blocker is the thread recorded for a lock on the same provider, or null if
                // none is recorded.
                var block = locks.FirstOrDefault(p => p.Key.Provider == provider).Value;
                StackTrace blockStackTrace = null;
                // A stack is captured only for another thread; the current thread's own stack is
                // appended below.
                if (block != null && block != Thread.CurrentThread)
                {
                    blockStackTrace = GetStackTrace(block);
                }
            
                var sb = new StringBuilder(e.Message).AppendLine();
                sb.Append("Owned locks: ");
                WriteLocks(locks, sb, Thread.CurrentThread);
            
                sb.AppendLine("Stack Trace: ");
                sb.AppendLine(new StackTrace(1, true).ToString());
            
                if (block != null)
                {
                    sb.AppendLine().Append("Locks of blocking Thread: ");
                    WriteLocks(locks, sb, block);
            
                    if (blockStackTrace != null)
                    {
                        sb.AppendLine("Stack Trace of blocking Thread: ").AppendLine(blockStackTrace.ToString());
                    }
                }
                JaltaliaLog<SlimLockHelper>.Log.Error(sb, e);
            }
            
            private static void WriteLocks(IList<KeyValuePair<SlimLockHelper,Thread>> capture, StringBuilder sb , Thread thread)
            {
                var first = true;
                // Lists the locks the given thread holds, separated by commas, and ends the line
                // with its managed thread id.
                foreach (var helper in capture.Where(p => p.Value == thread).Select(p => p.Key))
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(", ");
                    sb.Append(helper.ToString());
                }
                
                sb.AppendLine($" (ThreadId: {thread.ManagedThreadId})");
            }
            
            /// <summary>
            /// Suspends the target thread just long enough to capture its stack. A helper task
            /// signals that it has started, then polls done for about 200 one-millisecond sleeps.
            /// If the capture has not finished by then, the task resumes the target itself, so the
            /// thread is not left suspended.
            /// </summary>
            private static StackTrace GetStackTrace(Thread targetThread)
            {
                StackTrace stackTrace = null;
                var done = false;
                
                using (var ready = new ManualResetEventSlim())
                {
                    var task = Task.Run(() =>
                    {
                        ready.Set();
                        for (var i = 0; i < 200; i++)
                        {
                            if (done)
                                return;
                            Thread.Sleep(1);
                        }
            
                        try
                        {
                            targetThread.Resume();
                        }
                        catch (ThreadStateException ex)
                        {
                            // Thread ist bereits beendet
                        }
                    });
                    ready.Wait();

                    // Suspension starts only after the task is running, so the fallback resume is
                    // already armed.
                    targetThread.Suspend();
                    try
                    {
                        stackTrace = new StackTrace(targetThread, true);
                        done = true;
                    }
                    catch (ThreadStateException ex)
                    {
                        // Thread ist nicht verwaltet
                    }
                    finally
                    {
                        try
                        {
                            // Resumes only after a successful capture; after a failure, the task's
                            // fallback does the resume.
                            if (done)
                                targetThread.Resume();
                        }
                        catch (ThreadStateException ex)
                        {
                            // Thread ist beendet, kann nicht mehr fortgesetzt werden
                        }
                    }
                    // Waits at most 200 ms for the helper task, then returns the trace, or null if
                    // the capture failed.
                    task.Wait(200);
                    return stackTrace;
                }
            }
        }


        private sealed class ReleaseSlimLockMonitor : SlimLockMonitor
        {
            internal sealed override void LockTimeoutOccured(ISlimLockProvider provider, Exception e)
            {
                // The release variant logs only the exception, with no lock or stack details.
                JaltaliaLog<SlimLockHelper>.Log.Error(e);
            }
        }
    }
}
