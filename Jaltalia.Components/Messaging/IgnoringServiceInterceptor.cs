/*
 * Pass-through interceptor that only invokes executeCore. The synchronous Execute blocks on the
 * ValueTask's Result, and the asynchronous form hands back the ValueTask unchanged.
 */
using Jaltalia.Messaging.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal sealed class IgnoringServiceInterceptor : IServiceInterceptor
	{
		[SuppressMessage("Microsoft.Reliability",
				"CA2012:UseValueTasksCorrectly")]
		public TReply Execute<TReply>(RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
		{
			// A faulted task's exception is rethrown here.
			return executeCore(executionInfo).Result;
		}

		public ValueTask<TReply> ExecuteAsync<TReply>(RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
		{
			return executeCore(executionInfo);
		}
	}
}
