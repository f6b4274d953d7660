/*
 * Starts work on a given TaskScheduler with no cancellation token and default options, and lets a
 * caller block until pending work settles. Each Run overload hands straight to
 * TaskFactory.StartNew, and the obsolete StartNew overloads forward to Run. WaitForPendingTasks
 * polls for queued tasks on the current scheduler and for busy worker threads above the shared
 * baseline BasicLoadThreadCount, sleeping 100 ms per round.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.Annotations;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;

namespace Jaltalia {

	// see: http://blogs.msdn.com/b/pfxteam/archive/2012/10/05/how-do-i-cancel-non-cancelable-async-operations.aspx
	public static class TaskFactoryExtensions {
		private const string startNewIsObsoleteMessage = "use extension method 'Run' with same parameters instead";

		private static readonly JaltaliaLog logger = new(typeof(TaskFactoryExtensions));

		[Obsolete(startNewIsObsoleteMessage),ObsoleteFixByRename(nameof(Run))]
		public static System.Threading.Tasks.Task StartNew(this TaskFactory factory, Action action, TaskScheduler scheduler) {
			return Run(factory, action, scheduler);
		}

		public static System.Threading.Tasks.Task Run(this TaskFactory factory, Action action, TaskScheduler scheduler) {
			if(factory == null) throw new ArgumentNullException(nameof(factory));
			// TaskFactory.StartNew has no overload taking only a delegate and a scheduler, so the
			// token and options must be passed explicitly to reach the scheduler.
			return factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}

		[Obsolete(startNewIsObsoleteMessage),ObsoleteFixByRename(nameof(Run))]
		public static Task<TResult> StartNew<TResult>(this TaskFactory factory, Func<TResult> function, TaskScheduler scheduler) {
			return Run<TResult>(factory, function, scheduler);
		}

		public static Task<TResult> Run<TResult>(this TaskFactory factory, Func<TResult> function, TaskScheduler scheduler) {
			if (factory == null) throw new ArgumentNullException(nameof(factory));
			return factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}

		public static Task Run(this TaskFactory factory, Action<object?> action, TaskScheduler scheduler, object? state = null) {
			if (factory == null) throw new ArgumentNullException(nameof(factory));
			return factory.StartNew(action, state, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}

		public static Task<TResult> Run<TResult>(this TaskFactory factory, Func<object?, TResult> function, TaskScheduler scheduler, object? state = null) {
			if (factory == null) throw new ArgumentNullException(nameof(factory));
			return factory.StartNew(function, state, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}

		/// <summary>
		/// Count of worker threads treated as idle load; threads above it count as still running
		/// work.
		/// </summary>
		internal static int BasicLoadThreadCount { get; private set; } = GetOpenThreadCount();

		private static readonly TimeSpan runningTasksWaitTime = TimeSpan.FromMilliseconds(100);
		private static readonly TimeSpan defaultMaxRunningTasksWaitTime = TimeSpan.FromSeconds(10);

		public static void ResetPendingTasksCount() => BasicLoadThreadCount = GetOpenThreadCount();
		public static void WaitForPendingTasks(TimeSpan? maxWaitTime = null) {
			var countdown = new IntervalTimer(maxWaitTime ?? defaultMaxRunningTasksWaitTime, start: true);
			while (HasScheduledTasks || HasRunningThreads) {
				if (countdown.IsElapsed) {
					// Resetting first makes the current count the new baseline, so a later wait
					// does not stall on threads left over from this one.
					ResetPendingTasksCount();
					throw new TimeoutException(JaltaliaErrors.MaximumWaitTimeExceeded);
				}
				// Do *NOT* try to use the 'KPoorMansSpinWait' here because within tasks spin waiting is more 'expensive' then sleeping!
				logger.Warn(JaltaliaErrors.WaitForOpenTasks);
				Thread.Sleep((int)runningTasksWaitTime.TotalMilliseconds);
			}
		}

		/// <summary>
		/// Calls the scheduler's GetScheduledTasks by name through the Invoke extension; true when
		/// it yields any task.
		/// </summary>
		private static bool HasScheduledTasks => TaskScheduler.Current.Invoke<System.Collections.Generic.IEnumerable<Task>>("GetScheduledTasks", Array.Empty<object>()).Any();
		private static bool HasRunningThreads {
			get {
				var openThreads = GetOpenThreadCount();
				// The baseline only moves down here: with a baseline of 3, a count of 2 lowers it
				// to 2 and reports false, while a count of 5 reports true.
				if (openThreads < BasicLoadThreadCount) {
					BasicLoadThreadCount = openThreads;
				}
				return openThreads > BasicLoadThreadCount;
			}
		}

		private static int GetOpenThreadCount() {
			ThreadPool.GetMaxThreads(out var workerThreads, out _);
			ThreadPool.GetAvailableThreads(out var availableThreads, out _);
			// Busy worker threads, for example a maximum of 32767 with 32764 available gives 3;
			// completion-port threads are ignored.
			return workerThreads - availableThreads;
		}
	}
}
