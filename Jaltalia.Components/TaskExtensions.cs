#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia {
	/// <summary>
	/// Synchronous waiting and cancellation helpers for tasks.
	/// </summary>
	public static class TaskExtensions {

		/// <summary>
		/// Waits for the task to finish.
		/// All exceptions (including type <see cref="AggregateException"/>) are thrown catchable by any catch statement specified.
		/// This helps preventing <see cref="UnobservedTaskException"/>s raised by the task scheduler and makes the workflow
		/// of a synchronous wait more robust.
		/// </summary>
		/// <param name="task">The task to wait for.</param>
		/// <param name="timeout"></param>
		/// <returns>
		/// true if timeout is null or if the <see cref="Task"/> completed execution within the allotted
		/// time; otherwise, false.
		/// </returns>
		/// <seealso cref="KTask.Wait(TimeSpan?)"/>
		public static bool Finish(this Task task, TimeSpan? timeout = null) {
			if (task == null) throw new ArgumentNullException("task");
			// A finished or faulted task returns or throws at once, before Wait is called.
			if (task.Status == TaskStatus.RanToCompletion)
				return true;
			if (task.IsFaulted)
				throw task.Exception.WrapWithInnerException();
			try {
				// With no timeout this waits forever; a timeout only returns false and leaves the
				// task running.
				return task.Wait(timeout ?? Timeout.InfiniteTimeSpan);
			}
			catch (AggregateException) {
				// rethrow with stacktrace end retaining the raw exceptions
				task.GetAwaiter().GetResult();
				throw;
			}
		}

		/// <summary>
		/// Gets the result value of the task. If the encapsulated task is completed, its result is returned.
		/// Otherwise the call is blocked, waiting for the task to finish.
		/// Thrown exceptions are wrapped by an <see cref="InvalidOperationException"/> if an <see cref="AggregateException"/> is thrown.
		/// This helps preventing <see cref="UnobservedTaskException"/>s raised by the task scheduler and makes the workflow
		/// of a synchronous wait more robust.
		/// </summary>
		/// <typeparam name="T">The result type of this Task&lt;TResult&gt;</typeparam>
		/// <param name="task">The task</param>
		/// <returns>The result value of this Task&lt;TResult&gt; when it is completed</returns>
		/// <seealso cref="Task.Result"/>
		public static T GetCheckedResult<T>(this Task<T> task) {
			if (task == null) throw new ArgumentNullException("task");
			// Completed but not faulted includes cancelled; reading Result then throws an
			// AggregateException, which is not wrapped here.
			if (task.IsCompleted && !task.IsFaulted)
				return task.Result;
			if (task.IsFaulted)
				throw task.Exception.WrapWithInnerException();
			try {
				return task.Result;
			}
			catch (AggregateException ex) {
				throw ex.WrapWithInnerException();
			}
		}
		/// <summary>
		/// Configures the task for cancellation.
		/// </summary>
		public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken) {
			if (task is null) throw new ArgumentNullException(nameof(task));
			// An uncancellable token leaves the original task untouched, with no extra wrapper.
			if (cancellationToken == CancellationToken.None)
				return task;
			return WithCancellationCore(task, cancellationToken);
		}

		private static async Task<T> WithCancellationCore<T>(Task<T> task, CancellationToken cancellationToken) {
			// Continuations run asynchronously so the thread that cancels the token does not go on
			// to run the awaiting code inline.
			var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			using (cancellationToken.Register(trySetResult, tcs)) {
				var completedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
				// When cancellation wins, the original task keeps running and its result or fault
				// is not observed.
				if (!ReferenceEquals(task, completedTask))
					throw new OperationCanceledException(cancellationToken);
			}

			// Awaited again to get the result and to throw its own exception unwrapped.
			return await task.ConfigureAwait(false);
		}

		/// <summary>
		/// Configures the task for cancellation.
		/// </summary>
		public static Task WithCancellation(this Task task, CancellationToken cancellationToken) {
			if (task is null) throw new ArgumentNullException(nameof(task));
			if (cancellationToken == CancellationToken.None)
				return task;

			return WithCancellationCore(task, cancellationToken);
		}

		private static async Task WithCancellationCore(Task task, CancellationToken cancellationToken) {
			var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			using (cancellationToken.Register(trySetResult, tcs)) {
				var completedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
				if (!ReferenceEquals(task, completedTask))
					throw new OperationCanceledException(cancellationToken);
			}

			await task.ConfigureAwait(false);
		}

		// note: we create 'static delegates' here to help the C# compiler to enable some additional optimizations then executing cancellation logic
		// static delegates: closes not over any values, so the C# compiler can cache its evaluation and doesn't need to closure
		private static readonly Action<object?> trySetResult = source => (source as TaskCompletionSource<bool>)?.TrySetResult(true);
	}
}
