/*
 * Runs requests in the current process through their servlets. The entry points wrap each call in
 * ServiceMonitor.ExecuteMonitored with an Internal, Local execution info that carries this
 * dispatcher. A cached delegate per request type routes back into the matching Core method. The
 * Core methods validate the execution type, then run the servlet inline or start it on the default
 * task scheduler, depending on the calling type and DebugLocalAttributeBase. Procedures yield
 * VoidResult.Value so both kinds share the generic ValueTask result path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class LocalDispatcher
    {
        private readonly IExecutionContextValidator validator;

        internal LocalDispatcher(IExecutionContextValidator validator)
        {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        /// <summary>
        /// The monitored ValueTask goes into the result with a null request id, since nothing is
        /// queued on this path.
        /// </summary>
        internal ExecuteRequestResult<VoidResult> ExecuteProcedure<TRequest>(TRequest request, RequestCallingType callingType) where TRequest : RequestBase<TRequest>
            => new ExecuteRequestResult<VoidResult>(ServiceMonitor.ExecuteMonitored<VoidResult>(
                new RequestExecutionInfo(request, callingType, RequestExecutionDirection.Internal, ServiceRepositoryEntryType.Local, null, null,
                                         this, null), Delegates<TRequest>.ExecuteProcedureCore), null, true);

        internal ExecuteRequestResult<TReply> ExecuteFunction<TRequest, TReply>(TRequest request, RequestCallingType callingType) where TRequest : IRequestBase
            => new ExecuteRequestResult<TReply>(ServiceMonitor.ExecuteMonitored<TReply>(
                new RequestExecutionInfo(request, callingType, RequestExecutionDirection.Internal, ServiceRepositoryEntryType.Local, null, null,
                                         this, null), Delegates<TRequest, TReply>.ExecuteFunctionCore), null, true);

        /// <summary>
        /// When ShouldExecuteLocal is true, validation is skipped and the servlet runs inline even
        /// for async calls. Otherwise a Sync call runs inline and any other calling type runs on a
        /// thread-pool task.
        /// </summary>
        private ValueTask<VoidResult> ExecuteProcedureCore<TRequest>(TRequest request, RequestCallingType callingType) where TRequest : RequestBase<TRequest>
        {
            var debugLocal = DebugLocalAttributeBase.ShouldExecuteLocal(request);
            var callingSynchronously = callingType == RequestCallingType.Sync;
            if (!debugLocal)
            {
                validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.Local, callingType);
            }

            if (!debugLocal && !callingSynchronously)
            {
                // The request is passed as task state to a cached static delegate. Its own
                // CancellationToken is given too, so a token already cancelled before the task
                // starts keeps the servlet from running.
                return new ValueTask<VoidResult>(Task.Factory.StartNew(Delegates<TRequest>.ExecuteProcedureDelegate, request, request.CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default));
            }

            // The inline result is wrapped in a completed ValueTask, so an exception from the
            // servlet reaches the caller directly rather than through a task.
            return new ValueTask<VoidResult>(Delegates<TRequest>.ExecuteProcedure(request));
        }

        /// <summary>
        /// Makes the same inline-or-task decision as ExecuteProcedureCore, for requests that
        /// produce a TReply.
        /// </summary>
        private ValueTask<TReply> ExecuteFunctionCore<TRequest, TReply>(TRequest request, RequestCallingType callingType) where TRequest : IRequestBase
        {
            var debugLocal = DebugLocalAttributeBase.ShouldExecuteLocal(request);
            var callingSynchronously = callingType == RequestCallingType.Sync;
            if (!debugLocal)
            {
                validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.Local, callingType);
            }

            if (!debugLocal && !callingSynchronously)
            {
                return new ValueTask<TReply>(Task.Factory.StartNew(Delegates<TRequest, TReply>.ExecuteFunctionDelegate, request, request.CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default));
            }

            return new ValueTask<TReply>(Delegates<TRequest, TReply>.ExecuteFunction(request));
        }

        /// <remarks>
        /// Needed to cache generic methods in fields.
        /// </remarks>
        private static class Delegates<TRequest> where TRequest : RequestBase<TRequest>
        {
            internal static VoidResult ExecuteProcedure(TRequest request)
            {
                // Looks up the servlet for this request through the provider for TRequest and
                // executes it; the procedure's result is VoidResult.Value.
                ServletProvider<TRequest>.Instance.GetServlet(request).Execute(request);
                return VoidResult.Value;
            }

            /// <summary>
            /// Casts the dispatcher and the request back to their concrete types, so the execution
            /// info must carry a LocalDispatcher and a TRequest.
            /// </summary>
            internal static readonly Func<RequestExecutionInfo, ValueTask<VoidResult>> ExecuteProcedureCore
                = executionInfo => ((LocalDispatcher)executionInfo.Dispatcher)!.ExecuteProcedureCore((TRequest)executionInfo.Request, executionInfo.CallingType);

            /// <summary>
            /// Takes object so it fits the StartNew state overload without allocating a closure per
            /// call.
            /// </summary>
            internal static readonly Func<object, VoidResult> ExecuteProcedureDelegate = request => ExecuteProcedure((TRequest)request);
        }

        /// <remarks>
        /// Needed to cache generic methods in fields.
        /// </remarks>
        private static class Delegates<TRequest, TReply> where TRequest : IRequestBase
        {
            internal static TReply ExecuteFunction(TRequest request) => ServletProvider<TRequest, TReply>.Instance.GetServlet(request).Execute(request);

            internal static readonly Func<RequestExecutionInfo, ValueTask<TReply>> ExecuteFunctionCore
                = executionInfo => ((LocalDispatcher)executionInfo.Dispatcher)!.ExecuteFunctionCore<TRequest, TReply>((TRequest)executionInfo.Request, executionInfo.CallingType);

            internal static readonly Func<object, TReply> ExecuteFunctionDelegate = request => ExecuteFunction((TRequest)request);
        }
    }
}
