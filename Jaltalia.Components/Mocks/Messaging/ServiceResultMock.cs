/*
 * Test helper that installs an interceptor into ServiceMonitor, records every executed request,
 * and can answer requests with queued replies. Replies are queued per pair of request type and
 * reply type. When a request runs, the interceptor first dequeues from the list for the request's
 * exact runtime type, then from a catch-all list keyed by IRequestBase, and only if both are empty
 * does the real execution go ahead. Each queued reply is used once, and Dispose calls
 * ServiceMonitor.Cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using Jaltalia.Reflection;

namespace Jaltalia.Mocks.Messaging
{
	public sealed class ServiceResultMock : IDisposable
	{
		#region ReplyList<TRequest, TReply>

		/// <summary>
		/// FIFO of reply functions for one pair of request type and reply type; the concurrent
		/// queue lets parallel requests dequeue without a lock.
		/// </summary>
		private sealed class ReplyList<TRequest, TReply> where TRequest : class, IRequestBase
		{
			#region Private fields

			private readonly ConcurrentQueue<Func<RequestExecutionInfo, TReply>> replies =
				new ConcurrentQueue<Func<RequestExecutionInfo, TReply>>();

			#endregion

			#region Internal methods

			internal void Enqueue(Func<RequestExecutionInfo, TReply> replyFunc)
			{
				replies.Enqueue(replyFunc);
			}

			internal bool TryDequeue([MaybeNullWhen(false), NotNullWhen(true)] out Func<RequestExecutionInfo, TReply>? replyFunc)
			{
				return replies.TryDequeue(out replyFunc);
			}

			#endregion
		}

		#endregion

		private sealed class Interceptor : IServiceInterceptor
		{
			/// <summary>
			/// Keyed by the pair of request type and reply type; each value is a ReplyList stored
			/// as object, created on first use and cast back in GetReplyList. The dictionary also
			/// serves as the lock object.
			/// </summary>
			private readonly CacheDictionary<KeyValuePair<Type, Type>, object> replyLists =
				new CacheDictionary<KeyValuePair<Type, Type>, object>();

			internal IImmutableList<RequestExecutionInfo> ExecutedRequests { get; private set; } =
			System.Collections.Immutable.ImmutableList.Create<RequestExecutionInfo>();

			#region IServiceInterceptor Members

			public TReply Execute<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
			{
				// The immutable list is swapped under the lock so concurrent calls never lose an
				// entry, while readers get a consistent snapshot without locking.
				lock (replyLists)
				{
					ExecutedRequests = ExecutedRequests.Add(executionInfo);
				}

				// Reflection closes ExecuteCore over the request's runtime type, because only
				// TReply is known at compile time; for example, a FooRequest with reply type int
				// reads the list keyed by FooRequest and int.
				return this.InvokeGeneric<TReply>(
					nameof(ExecuteCore),
					new[] { executionInfo.Request.GetType(), typeof(TReply) },
					new object[] { executionInfo, executeCore });
			}

			[SuppressMessage("Microsoft.Reliability", "CA2012:UseValueTasksCorrectly")]
			private TReply ExecuteCore<TRequest, TReply>(RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
				where TRequest : class, IRequestBase
			{
				if (TryGetReply<TRequest, TReply>(out var replyFunc))
				{
					return replyFunc(executionInfo);
				}

				// Falls back to the catch-all list, which matches only functions queued with
				// exactly this TReply.
				if (TryGetReply<IRequestBase, TReply>(out replyFunc))
				{
					return replyFunc(executionInfo);
				}

				// With no queued reply the real execution runs, and this synchronous path blocks
				// on its result.
				return executeCore(executionInfo).Result;
			}

			public ValueTask<TReply> ExecuteAsync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
			{
				lock (replyLists)
				{
					ExecutedRequests = ExecutedRequests.Add(executionInfo);
				}

				return this.InvokeGeneric<ValueTask<TReply>>(
					nameof(ExecuteAsyncCore),
					new[] { executionInfo.Request.GetType(), typeof(TReply) },
					new object[] { executionInfo, executeCore });
			}

			public ValueTask<TReply> ExecuteAsyncCore<TRequest, TReply>(RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
				where TRequest : class, IRequestBase
			{
				if (TryGetReply<TRequest, TReply>(out var replyFunc))
				{
					return new ValueTask<TReply>(replyFunc(executionInfo));
				}

				if (TryGetReply<IRequestBase, TReply>(out replyFunc))
				{
					return new ValueTask<TReply>(replyFunc(executionInfo));
				}

				return executeCore(executionInfo);
			}

			#endregion

			private bool TryGetReply<TRequest, TReply>([MaybeNullWhen(false), NotNullWhen(true)] out Func<RequestExecutionInfo, TReply>? replyFunc)
				where TRequest : class, IRequestBase
			{
				var replyList = GetReplyList<TRequest, TReply>();

				return replyList.TryDequeue(out replyFunc);
			}

			private ReplyList<TRequest, TReply> GetReplyList<TRequest, TReply>()
				where TRequest : class, IRequestBase
			{
				return (ReplyList<TRequest, TReply>) replyLists.GetValue(
					new KeyValuePair<Type, Type>(typeof(TRequest), typeof(TReply)),
					// ReSharper disable once UnusedParameter.Local
					dummy => new ReplyList<TRequest, TReply>());
			}

			internal void Enqueue<TReply>(Func<RequestExecutionInfo, TReply> replyFunc)
			{
				GetReplyList<IRequestBase, TReply>().Enqueue(replyFunc);
			}

			internal void Enqueue<TRequest, TReply>(Func<TRequest, TReply> replyFunc)
				where TRequest : class, IRequestBase
			{
				GetReplyList<TRequest, TReply>().Enqueue(
					info => replyFunc((TRequest) info.Request));
			}
		}

		private readonly Interceptor interceptor = new Interceptor();

		public ServiceResultMock()
		{
			ServiceMonitor.Initialize(interceptor);
		}

		public ServiceResultMock(IServiceMonitoringProvider monitoringProvider)
		{
			ServiceMonitor.Initialize(monitoringProvider, TimeSpan.FromSeconds(1), interceptor);
		}

		#region Public methods

		public void Enqueue<TRequest, TReply>(TReply reply)
			where TRequest : class, IRequestBase
		{
			// Wraps the fixed reply in a function; queue it once for each call that should receive
			// it.
			Enqueue<TRequest, TReply>(info => reply);
		}

		/// <summary>
		/// The lookup uses exact runtime types, so replies queued under a base class or an
		/// interface other than IRequestBase are matched only by requests of exactly that type.
		/// </summary>
		public void Enqueue<TRequest, TReply>(Func<TRequest, TReply> replyFunc)
			where TRequest : class, IRequestBase
		{
			interceptor.Enqueue(replyFunc);
		}

		#endregion

		#region Public properties

		public IReadOnlyList<RequestExecutionInfo> ExecutedRequests => interceptor.ExecutedRequests;

		public IEnumerable<TRequest> ExecutedRequestsOfType<TRequest>()
		{
			// OfType matches derived types as well, unlike the reply lookup, which uses the exact
			// runtime type.
			return ExecutedRequests
				.Select(info => info.Request)
				.OfType<TRequest>();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			ServiceMonitor.Cleanup();
		}

		#endregion
	}
}
