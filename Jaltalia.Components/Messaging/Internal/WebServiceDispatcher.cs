/*
 * Sends outbound requests to a web service through WCF client connections. The procedure, function
 * and message entry points each follow the same path. They validate the calling type and describe
 * the call in a RequestExecutionInfo that names this dispatcher. They then pass
 * ServiceMonitor.ExecuteIntercepted a cached static delegate, which casts the info's Dispatcher
 * back to this class. Its core then chooses a sync or async path by CallingType. Each path
 * initializes the WCF client factory for its host contract, takes a method logger, and calls the
 * shared connection with the session token, the execution info and, when asynchronous, a cancel
 * delegate.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Jaltalia.Diagnostics;
using Jaltalia.Serialization;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed partial class WebServiceDispatcher
    {
        private readonly IServiceRepositoryProvider provider;
        private readonly IExecutionContextValidator validator;

        internal WebServiceDispatcher(IServiceRepositoryProvider provider, IExecutionContextValidator validator)
        {
            // Both dependencies are required; null throws at construction instead of at the first
            // call.
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        internal ExecuteRequestResult<VoidResult> ExecuteProcedure<TRequest>(TRequest request, IServiceRepositoryEntry entry, RequestCallingType callingType)
            where TRequest : RequestBase<TRequest>
        {
            // Validation runs before any client or interception work, so an invalid calling type
            // never reaches the service.
            this.validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.WebService, callingType);

            // The procedure path initializes its client factory here, before interception. The
            // function and message paths do it inside their cores. The cast throws if the entry is
            // not a web-service entry.
            WcfServletClientFactory<IServletHost<TRequest>>.Initialize((IWebServiceRepositoryEntry)entry);
            // The info carries this dispatcher, so the static delegate can call back into this
            // instance without capturing it.
            ExecuteRequestResult<VoidResult> result = new(ServiceMonitor.ExecuteIntercepted(new RequestExecutionInfo(
                request,
                callingType,
                RequestExecutionDirection.Outbound,
                ServiceRepositoryEntryType.WebService,
                null,
                entry,
                this,
                null,
                null,
                null,
                null),
                Delegates<TRequest>.ExecuteProcedureCore), null, true);
            return result;
        }

        internal ExecuteRequestResult<TReply> ExecuteFunction<TRequest, TReply>(TRequest request, IWebServiceRepositoryEntry entry, RequestCallingType callingType)
            where TRequest : RequestBase<TRequest, TReply>
        {
            this.validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.WebService, callingType);

            // The function and message entries already take IWebServiceRepositoryEntry, so no cast
            // is needed here.
            ExecuteRequestResult<TReply> result = new(ServiceMonitor.ExecuteIntercepted(
                new RequestExecutionInfo(
                    request,
                    callingType,
                    RequestExecutionDirection.Outbound,
                    ServiceRepositoryEntryType.WebService,
                    null,
                    entry,
                    this,
                    null,
                    null,
                    null,
                    null),
                Delegates<TRequest, TReply>.ExecuteFunctionCore), null, true);
            return result;
        }

        internal ExecuteRequestResult<TReply> ExecuteMessage<TRequest, TReply>(TRequest request, IWebServiceRepositoryEntry entry, RequestCallingType callingType)
            where TRequest : RequestMessageBase<TRequest, TReply>
        {
            this.validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.WebService, callingType);

            ExecuteRequestResult<TReply> result = new(ServiceMonitor.ExecuteIntercepted(
                new RequestExecutionInfo(
                    request,
                    callingType,
                    RequestExecutionDirection.Outbound,
                    ServiceRepositoryEntryType.WebService,
                    null,
                    entry,
                    this,
                    null,
                    null,
                    null,
                    null),
                MessageDelegates<TRequest, TReply>.ExecuteCore), null, true);
            return result;
        }

        /// <summary>
        /// Only Async takes the awaiting path; every other calling type runs synchronously.
        /// </summary>
        private ValueTask<VoidResult> ExecuteProcedureCore<TRequest>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest>
        {
            return executionInfo.CallingType switch
            {
                RequestCallingType.Async => this.ExecuteProcedureCoreAsync<TRequest>(executionInfo),
                _ => this.ExecuteProcedureCoreSync<TRequest>(executionInfo),
            };
        }

        /// <summary>
        /// Awaiting inside the using scope keeps the logger alive until the remote call completes.
        /// </summary>
        private async ValueTask<VoidResult> ExecuteProcedureCoreAsync<TRequest>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return await WcfServletConnection<IServletHost<TRequest>>.DefaultInstance.InvokeAsync(
                Delegates<TRequest>.ExecuteServerProcedureAsync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo,
                Delegates<TRequest>.Cancel).ConfigureAwait(false);
        }

        /// <summary>
        /// The remote call finishes before this method returns, so the logger is disposed after it.
        /// The result is wrapped in an already-completed ValueTask.
        /// </summary>
        private ValueTask<VoidResult> ExecuteProcedureCoreSync<TRequest>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return new ValueTask<VoidResult>(WcfServletConnection<IServletHost<TRequest>>.DefaultInstance.Invoke(
                Delegates<TRequest>.ExecuteServerProcedureSync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo));
        }

        /// <summary>
        /// A reply type that is a message contract goes to the message-servlet host, which gets the
        /// request and metadata wrapped in one RequestMessage. Any other reply type goes to the
        /// plain servlet host, which gets request and metadata as separate arguments.
        /// </summary>
        private ValueTask<TReply> ExecuteFunctionCore<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            return SerializationHelper.IsMessageContract(typeof(TReply))
                ? this.ExecuteMessageFunctionCore<TRequest, TReply>(executionInfo)
                : this.ExecuteRequestFunctionCore<TRequest, TReply>(executionInfo);
        }

        /// <summary>
        /// Unlike the function cores, this one and both of its sync and async paths each initialize
        /// the request-message client factory.
        /// </summary>
        private ValueTask<TReply> ExecuteMessageCore<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestMessageBase<TRequest, TReply>
        {
            WcfServletClientFactory<IRequestMessageServletHost<TRequest, TReply>>.Initialize((IWebServiceRepositoryEntry)(executionInfo.RepositoryEntry!));
            return executionInfo.CallingType switch
            {
                RequestCallingType.Async => this.ExecuteMessageCoreAsync<TRequest, TReply>(executionInfo),
                _ => this.ExecuteMessageCoreSync<TRequest, TReply>(executionInfo),
            };
        }

        /// <summary>
        /// The InvokeAsync task is awaited inside the using scope, so the logger is disposed only
        /// after the call completes.
        /// </summary>
        private async ValueTask<TReply> ExecuteMessageCoreAsync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestMessageBase<TRequest, TReply>
        {
            WcfServletClientFactory<IRequestMessageServletHost<TRequest, TReply>>.Initialize((IWebServiceRepositoryEntry)(executionInfo.RepositoryEntry!));
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return await WcfServletConnection<IRequestMessageServletHost<TRequest, TReply>>.DefaultInstance.InvokeAsync(
                MessageDelegates<TRequest, TReply>.ExecuteServerAsync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo,
                MessageDelegates<TRequest, TReply>.Cancel).ConfigureAwait(false);
        }

        private ValueTask<TReply> ExecuteMessageCoreSync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestMessageBase<TRequest, TReply>
        {
            WcfServletClientFactory<IRequestMessageServletHost<TRequest, TReply>>.Initialize((IWebServiceRepositoryEntry)(executionInfo.RepositoryEntry!));
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return new ValueTask<TReply>(WcfServletConnection<IRequestMessageServletHost<TRequest, TReply>>.DefaultInstance.Invoke(
                MessageDelegates<TRequest, TReply>.ExecuteServerSync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo));
        }

        /// <summary>
        /// The factory is set up for the message-servlet host contract that the following
        /// invocation uses.
        /// </summary>
        private ValueTask<TReply> ExecuteMessageFunctionCore<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            WcfServletClientFactory<IMessageServletHost<TRequest, TReply>>.Initialize((IWebServiceRepositoryEntry)(executionInfo.RepositoryEntry!));
            return executionInfo.CallingType switch
            {
                RequestCallingType.Async => this.ExecuteMessageFunctionCoreAsync<TRequest, TReply>(executionInfo),
                _ => this.ExecuteMessageFunctionCoreSync<TRequest, TReply>(executionInfo),
            };
        }

        /// <summary>
        /// The task is awaited here, so the logger is disposed when the call finishes rather than
        /// when this method first returns.
        /// </summary>
        private async ValueTask<TReply> ExecuteMessageFunctionCoreAsync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return await WcfServletConnection<IMessageServletHost<TRequest, TReply>>.DefaultInstance.InvokeAsync(
                Delegates<TRequest, TReply>.ExecuteServerMessageAsync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo,
                Delegates<TRequest, TReply>.CancelMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks until the service replies; disposing the logger comes after that.
        /// </summary>
        private ValueTask<TReply> ExecuteMessageFunctionCoreSync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return new ValueTask<TReply>(WcfServletConnection<IMessageServletHost<TRequest, TReply>>.DefaultInstance.Invoke(
                Delegates<TRequest, TReply>.ExecuteServerMessageSync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo));
        }

        /// <summary>
        /// The factory is set up for the plain servlet host contract, matching the connection type
        /// used below.
        /// </summary>
        private ValueTask<TReply> ExecuteRequestFunctionCore<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            WcfServletClientFactory<IServletHost<TRequest, TReply>>.Initialize((IWebServiceRepositoryEntry)(executionInfo.RepositoryEntry!));
            return executionInfo.CallingType switch
            {
                RequestCallingType.Async => this.ExecuteRequestFunctionCoreAsync<TRequest, TReply>(executionInfo),
                _ => this.ExecuteRequestFunctionCoreSync<TRequest, TReply>(executionInfo),
            };
        }

        private async ValueTask<TReply> ExecuteRequestFunctionCoreAsync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return await WcfServletConnection<IServletHost<TRequest, TReply>>.DefaultInstance.InvokeAsync(
                Delegates<TRequest, TReply>.ExecuteServerFunction,
                logger,
                GetSessionToken(executionInfo),
                executionInfo,
                Delegates<TRequest, TReply>.CancelFunction).ConfigureAwait(false);
        }

        /// <summary>
        /// Invoke returns the reply directly, so the ValueTask is already complete when returned.
        /// </summary>
        private ValueTask<TReply> ExecuteRequestFunctionCoreSync<TRequest, TReply>(RequestExecutionInfo executionInfo)
            where TRequest : RequestBase<TRequest, TReply>
        {
            using IMethodLogger? logger = GetLogger(executionInfo.Request);

            return new ValueTask<TReply>(WcfServletConnection<IServletHost<TRequest, TReply>>.DefaultInstance.Invoke(
                Delegates<TRequest, TReply>.ExecuteServerFunctionSync,
                logger,
                GetSessionToken(executionInfo),
                executionInfo));
        }

        /// <summary>
        /// The params array wraps the request as a single element. A null logger is allowed,
        /// because using skips disposal of null.
        /// </summary>
        private static IMethodLogger? GetLogger(params object?[]? parameters)
            => MethodLogger.Get(ServletMethod.Execute, WebServiceDispatcher.staticLogger, parameters);

        /// <summary>
        /// Static readonly fields give one delegate instance per closed request type. Their lambdas
        /// take the dispatcher and server as arguments and capture nothing.
        /// </summary>
        private static class Delegates<TRequest>
            where TRequest : RequestBase<TRequest>
        {
            internal static readonly Func<RequestExecutionInfo, ValueTask<VoidResult>> ExecuteProcedureCore = (RequestExecutionInfo executionInfo) => ((WebServiceDispatcher)executionInfo.Dispatcher).ExecuteProcedureCore<TRequest>(executionInfo);
            /// <summary>
            /// The server task carries no value, so the shared VoidResult.Value is returned once it
            /// finishes.
            /// </summary>
            internal static readonly Func<IServletHost<TRequest>, RequestExecutionInfo, Task<VoidResult>> ExecuteServerProcedureAsync = async (IServletHost<TRequest> server, RequestExecutionInfo info) =>
            {
                await server.Execute((TRequest)info.Request, info.Metadata).ConfigureAwait(false);
                return VoidResult.Value;
            };

            internal static readonly Func<IServletHost<TRequest>, RequestExecutionInfo, VoidResult> ExecuteServerProcedureSync = (IServletHost<TRequest> server, RequestExecutionInfo info) =>
            {
                // GetAwaiter().GetResult() blocks the calling thread and rethrows the server's
                // exception itself rather than an AggregateException.
                server.Execute((TRequest)info.Request, info.Metadata).GetAwaiter().GetResult();
                return VoidResult.Value;
            };

            /// <summary>
            /// The connection gets this delegate on the async path only; it cancels by the
            /// request's metadata.
            /// </summary>
            internal static readonly Action<IServletHost<TRequest>, RequestExecutionInfo> Cancel = (IServletHost<TRequest> server, RequestExecutionInfo info) =>
            {
                server.Cancel(info.Metadata);
            };
        }

        private static class Delegates<TRequest, TReply>
            where TRequest : RequestBase<TRequest, TReply>
        {
            internal static readonly Func<RequestExecutionInfo, ValueTask<TReply>> ExecuteFunctionCore = (RequestExecutionInfo executionInfo) => ((WebServiceDispatcher)executionInfo.Dispatcher).ExecuteFunctionCore<TRequest, TReply>(executionInfo);
            internal static readonly Func<IServletHost<TRequest, TReply>, RequestExecutionInfo, Task<TReply>> ExecuteServerFunction = (IServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute((TRequest)info.Request, info.Metadata);
            internal static readonly Func<IServletHost<TRequest, TReply>, RequestExecutionInfo, TReply> ExecuteServerFunctionSync = (IServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute((TRequest)info.Request, info.Metadata).GetAwaiter().GetResult();
            internal static readonly Action<IServletHost<TRequest, TReply>, RequestExecutionInfo> CancelFunction = (IServletHost<TRequest, TReply> server, RequestExecutionInfo info) =>
            {
                server.Cancel(info.Metadata);
            };

            /// <summary>
            /// The message host takes request and metadata combined into one RequestMessage, not as
            /// two arguments.
            /// </summary>
            internal static readonly Func<IMessageServletHost<TRequest, TReply>, RequestExecutionInfo, Task<TReply>> ExecuteServerMessageAsync = (IMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute(new RequestMessage<TRequest, TReply>((TRequest)info.Request, info.Metadata));
            internal static readonly Func<IMessageServletHost<TRequest, TReply>, RequestExecutionInfo, TReply> ExecuteServerMessageSync = (IMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute(new RequestMessage<TRequest, TReply>((TRequest)info.Request, info.Metadata)).GetAwaiter().GetResult();
            internal static readonly Action<IMessageServletHost<TRequest, TReply>, RequestExecutionInfo> CancelMessage = (IMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) =>
            {
                server.Cancel(info.Metadata);
            };
        }

        private static class MessageDelegates<TRequest, TReply>
            where TRequest : RequestMessageBase<TRequest, TReply>
        {
            internal static readonly Func<RequestExecutionInfo, ValueTask<TReply>> ExecuteCore = (RequestExecutionInfo executionInfo) => ((WebServiceDispatcher)executionInfo.Dispatcher).ExecuteMessageCore<TRequest, TReply>(executionInfo);
            /// <summary>
            /// Only the request is sent, since a request message carries its own data. Cancel still
            /// identifies the call by info.Metadata.
            /// </summary>
            internal static readonly Func<IRequestMessageServletHost<TRequest, TReply>, RequestExecutionInfo, Task<TReply>> ExecuteServerAsync = (IRequestMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute((TRequest)info.Request);
            internal static readonly Func<IRequestMessageServletHost<TRequest, TReply>, RequestExecutionInfo, TReply> ExecuteServerSync = (IRequestMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) => server.Execute((TRequest)info.Request).GetAwaiter().GetResult();
            internal static readonly Action<IRequestMessageServletHost<TRequest, TReply>, RequestExecutionInfo> Cancel = (IRequestMessageServletHost<TRequest, TReply> server, RequestExecutionInfo info) =>
            {
                server.Cancel(info.Metadata);
            };
        }

        /// <summary>
        /// Shared by every dispatcher instance; GetLogger passes it to MethodLogger.Get.
        /// </summary>
        private static readonly JaltaliaLog staticLogger = new(typeof(WebServiceDispatcher));
    }
}
