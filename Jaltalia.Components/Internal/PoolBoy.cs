/*
 * Runs subscribed cleanup actions periodically on one low-priority background thread.
 * Subscriptions are grouped by interval into CleanupEntry objects, whose multicast event holds
 * every action for that interval. The thread wakes every EffectiveMinInterval and calls each entry
 * whose NextCleanup has passed. Each entry runs on a task that is waited for up to
 * MaxSingleCleanupDuration. Suspend and Resume keep a counter that pauses the periodic passes, and
 * Terminate ends the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;

namespace Jaltalia.Internal
{
    /// <summary>
    ///     Enables execution of cleanups in regular intervals (arbitrary length). All subscribed actions with
    ///     the same interval are called by the same runner thread.
    ///     <para />
    ///     Use <see cref="MinInterval" /> to limit the minimum period between recurring cleanups.
    /// </summary>
    public static class PoolBoy
    {
        /// <summary>
        /// The runner's own wake-up period. It caps EffectiveMinInterval, so with MinInterval at
        /// 10s the effective minimum is 5s.
        /// </summary>
        private static readonly TimeSpan poolBoyInterval           = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The pause after a cleanup fails with anything other than a timeout. It blocks the runner
        /// thread, and every remaining entry in that pass waits too.
        /// </summary>
        private static readonly TimeSpan waitAfterExceptionDuration = TimeSpan.FromSeconds(10);
        private static readonly JaltaliaLog logger     = new JaltaliaLog(typeof(PoolBoy));
        private static readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Keyed by interval, so all actions with the same interval share one entry and one
        /// NextCleanup.
        /// </summary>
        private static readonly ICacheDictionary<TimeSpan, CleanupEntry> entries = new CacheDictionary<TimeSpan, CleanupEntry>();
        private static          bool                                     isAppDomainAlive = true;
        private static          int                                      suspendedCount;

        public static TimeSpan DefaultInterval { get; } = TimeSpan.FromSeconds(60);
        internal static TimeSpan MaxSingleCleanupDuration { get; set; } = TimeSpan.FromSeconds(60);
        public static  TimeSpan MinInterval { get; private set; } = TimeSpan.FromSeconds(10);
        internal static int     EntryCount => entries.Count;

        /// <summary>
        /// Returns the smaller of the two values. With the defaults 5s and 10s it gives 5s.
        /// </summary>
        internal static TimeSpan EffectiveMinInterval => poolBoyInterval <= MinInterval ? poolBoyInterval : MinInterval;

        /// <summary>
        /// In design mode neither the thread nor the unload hook is set up. Subscribed cleanups
        /// then run only through ExecuteCleanup.
        /// </summary>
        static PoolBoy()
        {
            if (EnvironmentHelper.IsDesignMode)
            {
                return;
            }

            AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;

            new Thread(CleanupEndlessly)
            {
                IsBackground = true,
                Name         = nameof(PoolBoy),
                Priority     = ThreadPriority.Lowest
            }.Start();
        }

        private static void CurrentDomain_DomainUnload(object sender, EventArgs e) => Terminate();

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Terminate()
        {
            isAppDomainAlive = false;
            // The event is a manual-reset event, so once set it stays set. The runner wakes at
            // once, sees isAppDomainAlive false and leaves the loop.
            waitHandle.Set();
        }

        private static void CleanupEndlessly()
        {
            // Each pass runs only the due entries, then waits up to EffectiveMinInterval, or less
            // if Terminate sets the handle.
            while (isAppDomainAlive)
            {
                // While any Suspend is outstanding, passes that start are skipped but the loop
                // keeps waking.
                if (suspendedCount == 0)
                {
                    ExecuteCleanupAsync(false);
                }

                waitHandle.WaitOne(EffectiveMinInterval);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void ExecuteCleanup(bool synchronous)
        {
            // The count is raised for the whole explicit run, so periodic passes starting
            // meanwhile are skipped. Resume in finally undoes it even if a cleanup throws.
            Suspend();

            try
            {
                if (synchronous)
                {
                    // The synchronous path calls each entry directly on the caller's thread with
                    // no timeout. An exception ends the loop and reaches the caller.
                    foreach (var entryPair in entries.ToArray())
                    {
                        entryPair.Value.CallCleanup(false);
                    }
                    return;
                }

                // Here every entry runs regardless of NextCleanup, with the same timeout and error
                // handling as the periodic pass.
                ExecuteCleanupAsync(true);
            }
            finally
            {
                Resume();
            }
        }

        private static void ExecuteCleanupAsync(bool callEveryEntry)
        {
            IEnumerable<KeyValuePair<TimeSpan, CleanupEntry>> cleanupEntries = entries.ToArray();

            if (!callEveryEntry)
            {
                // The filter is lazy, so the time is checked as each entry is reached during the
                // loop.
                cleanupEntries = cleanupEntries.Where(entry => entry.Value.NextCleanup <= DateTime.UtcNow);
            }

            foreach (var entryPair in cleanupEntries)
            {
                try
                {
                    // Although the argument is named async, this call blocks until the task ends
                    // or the timeout passes.
                    entryPair.Value.CallCleanup(true);
                }
                catch (Exception e) when (!e.IsFatal())
                {
                    logger.WarnFormat(e, "Fehler bei CleanupEndlessly({0})", entryPair.Value.CleanupName);

                    // A timeout is already logged with the cleanup name and the entry's next time
                    // is pushed back, so only other failures add the 10s pause.
                    if (!(e is TimeoutException))
                    {
                        Thread.Sleep(waitAfterExceptionDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Überspringt <b>alle</b> Zeitabstände.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Suspend() => Interlocked.Increment(ref suspendedCount);

        /// <summary>
        /// Reaktiviert <b>alle</b> Zeitabstände (wenn alle entsprechend angemeldeten <see cref="Suspend"/>-Zähler wieder auf null sind).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Resume() => Interlocked.Decrement(ref suspendedCount);

        /// <summary>
        /// The interval must be at least EffectiveMinInterval. With the defaults, 4s throws and 5s
        /// is accepted. The first subscription for an interval creates its entry, whose first call
        /// comes one interval later.
        /// </summary>
        public static void Subscribe(Action cleanup, TimeSpan interval)
        {
            if (cleanup == null)
            {
                throw new ArgumentNullException(nameof(cleanup));
            }

            if (interval < EffectiveMinInterval)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), JaltaliaErrors.IntervalTooSmall.FormatWith(interval, EffectiveMinInterval));
            }

            entries.GetValue(interval, i => new CleanupEntry(i)).Cleanup += cleanup;
        }

        /// <summary>
        /// Does nothing if no entry exists for that interval. An entry whose event becomes empty
        /// stays in the dictionary, and CallCleanup then only moves its NextCleanup on.
        /// </summary>
        public static void Unsubscribe(Action cleanup, TimeSpan interval)
        {
            if (entries.TryGetValue(interval, out var entry))
            {
                entry.Cleanup -= cleanup;
            }
        }
    }

    /// <summary>
    /// Holds the combined cleanup delegate for one interval and the UTC time it is next due.
    /// </summary>
    internal sealed class CleanupEntry
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(PoolBoy));

        internal CleanupEntry(TimeSpan interval)
        {
            Interval      = interval;
            NextCleanup   = DateTime.UtcNow + Interval;
        }

        internal event Action Cleanup;

        internal TimeSpan Interval { get; }

        internal DateTime NextCleanup { get; private set; }

        internal void CallCleanup(bool async)
        {
            // The event is copied into a local first, so a concurrent Unsubscribe can't null it
            // between the check and the call.
            var cleanup = Cleanup;

            if (cleanup != null)
            {
                if (async)
                {
                    CleanupAsync(cleanup);
                }
                else
                {
                    cleanup();
                }
            }

            // The next time is counted from when the call finishes, not from when it was due. For
            // example, if a 60s entry is due at 10:00 and finishes at 10:00:03, it is next due at
            // 10:01:03.
            NextCleanup   = DateTime.UtcNow + Interval;
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "WrapWithInnerException hat sich als richtiger herausgestellt")]
        private void CleanupAsync(Action cleanup)
        {
            var task = Task.Run(cleanup);

            try
            {
                // Returns false when the task is still running after MaxSingleCleanupDuration. The
                // task keeps running, and a continuation disposes it and logs a fault later.
                if (!task.Wait(PoolBoy.MaxSingleCleanupDuration))
                {
                    task.ContinueWith(HandleTimedOutTask, TaskScheduler.Default);

                    var message = JaltaliaErrors.TimeoutExceeded.FormatWith( CleanupName, PoolBoy.MaxSingleCleanupDuration );

                    // A process dump is created only when the "createDumpsForPoolBoyHangups"
                    // setting is exactly "true".
                    if (ConfigurationHelper.Get("createDumpsForPoolBoyHangups", "false") == "true")
                    {
                        logger.ErrorFormat(message + $" - Dump: {ProcessDumper.Create( @"C:\Program Files\SysInternals\procdump.exe" ).Execute()}");
                    }

                    // This is set here because the TimeoutException below skips the update in
                    // CallCleanup.
                    NextCleanup = DateTime.UtcNow + Interval;

                    throw new TimeoutException(message);
                }

                task.Dispose();
            }
            catch (AggregateException e)
            {
                // An exception thrown by the cleanup surfaces from Wait as AggregateException, and
                // is rethrown wrapped around its inner exception.
                throw e.WrapWithInnerException();
            }
        }

        internal string CleanupName
        {
            get
            {
                var cleanup = Cleanup;

                if (cleanup != null)
                {
                    // Built from the last handler's target and method when several actions share
                    // the interval. With no subscribers, the PoolBoy type name is used.
                    return $"{cleanup.Target}({cleanup.Method})";
                }

                return typeof(PoolBoy).FullName;
            }
        }

        private void HandleTimedOutTask(Task task)
        {
            if (task.IsFaulted)
            {
                logger.WarnFormat(task.Exception.WrapWithInnerException(), "Cleanup {0} exceeded timeout and threw an exception", CleanupName);
            }

            task.Dispose();
        }
    }
}
