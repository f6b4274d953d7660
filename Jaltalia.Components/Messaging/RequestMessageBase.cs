using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;
using Jaltalia.Serialization;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading.Tasks;


namespace Jaltalia.Messaging
{
    /// <summary>
    /// Base class for Request Messages.
    /// </summary>
    [MessageContract]
    public abstract class RequestMessageBase<TRequest, TReply> : IRequestBase, IExtensibleDataObject
        where TRequest : RequestMessageBase<TRequest, TReply>
    {
        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>
        /// The metadata.
        /// </value>
        [MessageHeader]
        internal RequestMetadata Metadata { get; private set; } = new RequestMetadata();

        [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
        ExtensionDataObject IExtensibleDataObject.ExtensionData { get => extensionData; set => extensionData = value; }
        private ExtensionDataObject extensionData;

        /// <summary>
        /// Executes the request messge synchronously.
        /// </summary>
        /// <returns>
        /// The successfull messsge reply.
        /// </returns>
        /// <exception cref="MessageExecutionException">
        /// Could not execute century service reqeust
        /// or
        /// No reply message returned.
        /// </exception>
        public TReply ExecuteSync()
        {
            // The cast only succeeds when the derived type names itself as TRequest. The generic
            // constraint alone does not guarantee this, and a mismatch throws
            // InvalidCastException.
            var request = (TRequest)this;

            // Validation runs before dispatch, so an invalid request never reaches the dispatcher.
            DataContractValidator.Validate(request);

            var response = ServiceRepository.Dispatcher.ExecuteMessage<TRequest, TReply>(request, RequestCallingType.Sync);
            return response.Result;
        }

        /// <summary>
        /// Executes the request messge asynchronously.
        /// </summary>
        /// <returns>
        /// The successfull messsge reply.
        /// </returns>
        /// <exception cref="MessageExecutionException">
        /// Could not execute century service reqeust
        /// or
        /// No reply message returned.
        /// </exception>
        public AsyncResult ExecuteAsync()
        {
            var request = (TRequest)this;

            DataContractValidator.Validate(request);

            return new AsyncResult(request);
        }

        /// <summary>
        /// Executes the request message locally on the client.
        /// Intendended for local managed services.
        /// </summary>
        /// <param name="shouldExecuteIntercepted">If true, service monitors will be informed through OnRequestExecuted() method.</param>
        /// <returns>The successfull messsge reply.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2012:UseValueTasksCorrectly")]
        [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
        object IRequestBase.ExecuteLocal(bool shouldExecuteIntercepted)
        {
            var request = (TRequest)this;

            DataContractValidator.Validate(request);

            if (shouldExecuteIntercepted)
            {
                var executionInfo = new RequestExecutionInfo(request, RequestCallingType.Sync, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.Local);
                // The delegate runs the request taken from the execution info, not the captured
                // one. The synchronous reply is wrapped because the monitor expects a ValueTask.
                var intercepted = ServiceMonitor.ExecuteIntercepted<TReply>(executionInfo, (ex) => new ValueTask<TReply>(ExecuteLocalCore((TRequest)ex.Request)));
                // The ValueTask is read exactly once, which is the use the CA2012 suppression
                // covers.
                return intercepted.Result;
            }
            else
            {
                return ExecuteLocalCore(request);
            }
        }

        private static TReply ExecuteLocalCore(TRequest request)
        {
            // The servlet is looked up for each request, not per type.
            var servlet = ServletProvider<TRequest, TReply>.Instance.GetServlet(request);

            return servlet.Execute(request);
        }

        IAsyncRequestResult IRequestBase.ExecuteAsync()
        {
            return ExecuteAsync();
        }

        object IRequestBase.ExecuteSync()
        {
            return ExecuteSync();
        }

        /// <summary>
        /// Callers async result.
        /// Represents an ExecuteAsync Request in progress.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "JDoe: Das ist hier so beabsichtigt, um bei der Deklaration keine spitzen Klammern zu erzwingen!")]
        public class AsyncResult : AsyncRequestResult, IAsyncRequestResult, INotifyCompletion
        {
            internal AsyncResult(TRequest request) : base(request)
            {
                Request = request;

                // CanWait is virtual and read during construction, so a subclass override applies
                // here before that subclass's constructor body runs. In this class it is always
                // true, so the request starts at once rather than when awaited.
                if (CanWait)
                {
                    Task = ExecuteRequest();
                    // A request that fails before its first await completes leaves the task
                    // already faulted. GetResult rethrows that original exception here, so
                    // ExecuteAsync throws directly instead of returning a failed result.
                    if (Task.IsFaulted)
                    {
                        Task.GetAwaiter().GetResult();
                    }
                }
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public virtual string Id
            {
                // This is always null and hidden from the editor.
                get { return null; }
            }

            private async Task ExecuteRequest()
            {
                RequestBase.AsyncRequestStarted();

                try
                {
                    // ConfigureAwait(false) keeps the continuation from posting back to the
                    // caller's context, which may be blocked reading Reply.
                    var response = await ServiceRepository.Dispatcher.ExecuteMessage<TRequest, TReply>(Request, RequestCallingType.Async).Task.ConfigureAwait(false);
                    reply = response;
                }
                catch (OperationCanceledException ex)
                {
                    Logger.ErrorFormat(ex, "ExecuteRequest - Canceled", Array.Empty<object>());
                    // The exception is logged and rethrown, so it still faults the task.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat(ex, "ExecuteRequest", Array.Empty<object>());
                    throw;
                }
                finally
                {
                    // This is set in finally, so it becomes true on failure and cancellation as
                    // well as on success.
                    RequestExecuted = true;
                    // Paired with AsyncRequestStarted in finally, so the start and finish calls
                    // stay balanced whatever the outcome.
                    RequestBase.AsyncRequestFinished();
                }
            }

            public TRequest Request { get; }

            private TReply reply;

            /// <summary>
            /// Gets the reply.
            /// </summary>
            /// <value>
            /// The reply.
            /// </value>
            /// <exception cref="MessageExecutionException">ExecuteAsync failed.</exception>
            public virtual TReply Reply
            {
                get
                {
                    // A recorded failure is thrown before any wait for completion.
                    TryThrowException();
                    // reply is assigned only after the dispatch completes, so reading it earlier
                    // would return default(TReply).
                    if (!IsCompleted)
                    {
                        Finish();
                    }
                    return reply;
                }
            }

            #region Awaiter

            /// <summary>
            /// Just used for the ( x++; await x; ) Syntax.
            /// </summary>
            /// <returns></returns>
            [EditorBrowsable(EditorBrowsableState.Never)]
            [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
            public AsyncResult GetAwaiter()
            {
                // The result is its own awaiter, so it can be awaited directly without wrapping it
                // in a Task.
                return this;
            }

            object IAsyncRequestResult.GetResult()
            {
                return Reply;
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
            public TReply GetResult()
            {
                return Reply;
            }

            IAsyncRequestResult IAsyncRequestResult.GetAwaiter()
            {
                return this;
            }

            /// <summary>
            /// Used for await task.Result Syntax and made awaiter look like ValueTask
            /// </summary>
            /// <param name="continueOnCapturedContext"></param>
            /// <returns></returns>
            public AsyncResult ConfigureAwait(bool continueOnCapturedContext)
            {
                ConfigureAwaitCore(continueOnCapturedContext);
                // Returning the same instance lets "await x.ConfigureAwait(false)" work as it does
                // on a ValueTask.
                return this;
            }

            IAsyncRequestResult IAsyncRequestResult.ConfigureAwait(bool continueOnCapturedContext)
            {
                return ConfigureAwait(continueOnCapturedContext);
            }

            /// <summary>
            /// Always true.
            /// </summary>
            public override bool CanWait => true;

            object IAsyncRequestResult.Reply => Reply;

            #endregion
        }
    }
}
