/*
 * Extension methods that wait on a sequence of async request results, either for all of them or
 * for the first to finish; the generic overloads then read the replies from the results. Every
 * public method goes through WhenCore, which checks each result and gathers the non-null tasks
 * before handing them to Task.WhenAll or Task.WhenAny.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	public static class AsyncRequestResultExtensions
	{
		public static Task WhenAll(this IEnumerable<AsyncRequestResult> results)
		{
			return WhenCore(results, Task.WhenAll);
		}

		public static Task WhenAny(this IEnumerable<AsyncRequestResult> results)
		{
			return WhenCore(results, Task.WhenAny);
		}

		public static async Task<IEnumerable<TReply>> WhenAll<TRequest, TReply>(
			this IEnumerable<RequestBase<TRequest, TReply>.AsyncResult> results)
			where TRequest : RequestBase<TRequest, TReply>
		{
			await WhenCore(results, Task.WhenAll).ConfigureAwait(false);

			// The results sequence is enumerated again here, after WhenCore already walked it
			// once, and the replies are read lazily through the returned Select.
			return results.Select(result => result.Reply);
		}

		public static async Task<TReply?> WhenAny<TRequest, TReply>(
			this IEnumerable<RequestBase<TRequest, TReply>.AsyncResult> results)
			where TRequest : RequestBase<TRequest, TReply>
		{
			await WhenCore(results, Task.WhenAny).ConfigureAwait(false);

			// Picks the first result in sequence order that reports completion, which need not be
			// the one whose task finished first.
			return results.First(result => result.IsCompleted).Reply;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly")]
		private static Task WhenCore(
			IEnumerable<AsyncRequestResult> results,
			Func<IEnumerable<Task>, Task> when)
		{
			if (results == null)
			{
				throw new ArgumentNullException(nameof(results));
			}

			var tasks = new List<Task>();

			foreach (var result in results)
			{
				if (result == null)
				{
					throw new ArgumentNullException(nameof(result));
				}

				// A single result that cannot be waited on makes the whole call throw before any
				// waiting starts.
				if (!result.CanWait)
				{
					throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportCallbacks);
				}

				// Results without a task are skipped and never delay the wait; if none has a task,
				// the delegate receives an empty list.
				if (result.Task != null)
				{
					tasks.Add(result.Task);
				}
			}

			return when(tasks);
		}
	}
}
