/*
 * Wraps request execution: both members receive the execution info and a core delegate that
 * returns a ValueTask, and give the reply back either synchronously or as a ValueTask.
 */
using System;
using System.Threading.Tasks;

namespace Jaltalia.Messaging.Internal;

public interface IServiceInterceptor
{
	TReply Execute<TReply>( RequestExecutionInfo executionInfo, Func<RequestExecutionInfo, ValueTask<TReply>> executeCore );
	ValueTask<TReply> ExecuteAsync<TReply>( RequestExecutionInfo executionInfo, Func<RequestExecutionInfo, ValueTask<TReply>> executeCore );
}
