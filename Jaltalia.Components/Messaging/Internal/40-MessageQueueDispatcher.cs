/*
 * Writes requests to a message queue table instead of running them. Enqueue checks the calling
 * type with the validator. It then sends the request through ServiceMonitor.ExecuteIntercepted
 * with a cached delegate, which finds this instance through the execution info's Dispatcher and
 * calls EnqueueCore. EnqueueCore merges per-request overrides with the repository entry via
 * GetRequestInfo, fills a cloned request table and saves one AsyncRequest. It then either hands
 * the table to a transaction context or writes it at once. CreateMessageQueueRequest builds the
 * same kind of row from raw values and always writes it at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Jaltalia.Data;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class MessageQueueDispatcher
    {
        private readonly IMessageQueueTableProvider tableProvider;
        private readonly IExecutionContextValidator validator;

        internal MessageQueueDispatcher(IMessageQueueTableProvider tableProvider, IExecutionContextValidator validator)
        {
            this.tableProvider = tableProvider ?? throw new ArgumentNullException(nameof(tableProvider));
            this.validator     = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        /// <summary>
        /// The delegate wraps the synchronous EnqueueCore result in a completed ValueTask. Result
        /// blocks on what ExecuteIntercepted returns, so the caller gets the saved AsyncRequest and
        /// its Id directly.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2012:UseValueTasksCorrectly")]
        internal AsyncRequest Enqueue<TRequest>(TRequest request, IMessageQueueRepositoryEntry entry, RequestCallingType callingType) where TRequest : IRequestBase
        {
            // Validation runs first, so a request type that may not use the queue, or a
            // synchronous call, throws before any table is created or row saved.
            validator.ValidateExecutionType<TRequest>(ServiceRepositoryEntryType.MessageQueue, callingType);

            return ServiceMonitor.ExecuteIntercepted<AsyncRequest>(
                new RequestExecutionInfo(request, RequestCallingType.Sync, RequestExecutionDirection.Outbound, ServiceRepositoryEntryType.MessageQueue, null, entry,
                                         this, null), Delegates<TRequest>.EnqueueCore).Result;
        }

        internal string CreateMessageQueueRequest(string databaseName, int queueId, int priority, TimeSpan delay, string requestName, string methodName, int parameterCount,
                                                  string parameters, string objectType, string objectKey)
        {
            // The provider hands out a clone, so this table has the request schema for the
            // database but none of the rows written by other calls.
            var table   = tableProvider.CreateTable(databaseName);
            var options = new AsyncRequestOptions(delay, priority, queueId, objectType, objectKey);
            var info    = new RequestSerializationInfo(requestName, methodName, parameterCount, parameters, new RequestMetadata());
            var request = new AsyncRequest(table, options, info);
            // Save runs before UpdateData so the table holds the request's data when it is
            // written; the write is immediate because this path has no transaction context.
            request.Save();
            JaltaliaConnection.UpdateData(table);
            return request.Id;
        }

        /// <summary>
        /// The order is: resolve queue settings, serialize the request, build the options, save
        /// into the table, then persist or defer.
        /// </summary>
        private AsyncRequest EnqueueCore<TRequest>(RequestExecutionInfo executionInfo) where TRequest : IRequestBase
        {
            var info         = GetRequestInfo(executionInfo);
            var table        = tableProvider.CreateTable(info.DatabaseName);
            var requestInfo  = RequestSerializationInfo.Create<TRequest>(executionInfo);
            var requestOptions = AsyncRequestOptions.Create(executionInfo.Request, in info);
            // The owner recorded in the execution info is carried onto the queued row.
            var request      = new AsyncRequest(table, requestOptions, requestInfo) { OwnerId = executionInfo.OwnerId };
            request.Save();

            // A transactional request with a context defers the write: the table joins the context
            // and is stored with it. Any other request is written immediately through UpdateData.
            var context = (executionInfo.Request as ITransactionalRequest)?.Context;
            if (context != null)
            {
                context.Add(table);
            }
            else
            {
                JaltaliaConnection.UpdateData(table);
            }

            return request;
        }

        /// <summary>
        /// Request interfaces override the repository entry. Delay, database name and queue id come
        /// from the request when it implements IDelayedRequest or IAddressedRequest, and otherwise
        /// from the entry. A null database name from an addressed request also falls back to the
        /// entry.
        /// </summary>
        private static MessageQueueRequestInfo GetRequestInfo(RequestExecutionInfo executionInfo)
        {
            var delayedRequest      = executionInfo.Request as IDelayedRequest;
            var addressedRequest    = executionInfo.Request as IAddressedRequest;
            var prioritizedRequest  = executionInfo.Request as IPrioritizedRequest;
            // The direct cast throws if the resolved entry is not a message queue entry.
            var repositoryEntry     = (IMessageQueueRepositoryEntry)executionInfo.RepositoryEntry;

            var delayTime       = delayedRequest?.Delay ?? repositoryEntry!.Delay;
            var databaseName    = addressedRequest?.DatabaseName ?? repositoryEntry!.DatabaseName;
            var queueId         = addressedRequest?.QueueId ?? repositoryEntry!.QueueId;
            // Priority is additive. An entry priority of 5 with a PriorityOffset of -2 gives 3,
            // and a request without IPrioritizedRequest keeps 5.
            var priority        = repositoryEntry!.Priority + (prioritizedRequest?.PriorityOffset ?? 0);

            return new MessageQueueRequestInfo(delayTime, databaseName, queueId, priority);
        }

        /// <remarks>
        /// Needed to cache generic methods in fields.
        /// </remarks>
        private static class Delegates<TRequest> where TRequest : IRequestBase
        {
            /// <summary>
            /// One delegate per TRequest is built once and reused. It casts Dispatcher back to
            /// MessageQueueDispatcher, so the execution info must carry the instance that called
            /// Enqueue.
            /// </summary>
            internal static readonly Func<RequestExecutionInfo, ValueTask<AsyncRequest>> EnqueueCore
                = executionInfo => new ValueTask<AsyncRequest>(((MessageQueueDispatcher)executionInfo.Dispatcher)!.EnqueueCore<TRequest>(executionInfo));
        }
    }

    /// <summary>
    /// Holds the queue settings resolved by GetRequestInfo; it is passed by readonly reference to
    /// AsyncRequestOptions.Create.
    /// </summary>
    internal readonly struct MessageQueueRequestInfo
    {
        internal TimeSpan Delay { get; }

        internal string DatabaseName { get; }

        internal long QueueId { get; }

        internal long Priority { get; }

        internal MessageQueueRequestInfo(TimeSpan delay, string databaseName, long queueId, long priority)
        {
            Delay = delay;
            DatabaseName = databaseName;
            QueueId = queueId;
            Priority = priority;
        }
    }
}
