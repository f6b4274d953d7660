/*
 * Runs a client-side WCF call with cancellation. It takes the execution info, the WCF manager and
 * operation, a callback that produces the result task, and a separate cancel action on the same
 * server interface, and the wrapper itself is disposable.
 */
using Jaltalia.ServiceModel.Internal;
using System;
using System.Threading.Tasks;

namespace Jaltalia.Messaging.Internal;

interface IClientCancellationWrapper : IDisposable
{
	Task<TResult> ExecuteWithCancellation<TResult, TServerInterface>( RequestExecutionInfo executionInfo, WcfManager<TServerInterface> manager, WcfRequestOperation<TServerInterface> operation, Func<TServerInterface, RequestExecutionInfo, Task<TResult>> callback, Action<TServerInterface, RequestExecutionInfo> cancel )
		 where TServerInterface : class;
}
