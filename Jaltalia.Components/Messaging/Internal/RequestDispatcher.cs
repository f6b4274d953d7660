/*
 * Routes each request to local execution, a message queue or a web service, according to the entry
 * type resolved for it. The constructor builds the three dispatchers around one shared validator,
 * which is the provider itself when it implements IExecutionContextValidator. Procedures,
 * functions and messages go through the same switch. Queued calls return at once with the new
 * queue request's Id and no real reply. A dispatcher built without arguments wraps the fallback
 * provider and reports IsInitialized as false.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Runtime.InteropServices;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Messaging.Internal
{
    internal sealed partial class RequestDispatcher
    {
        private readonly IServiceRepositoryProvider provider;
        private readonly LocalDispatcher localDispatcher;
        private readonly MessageQueueDispatcher messageQueueDispatcher;
        private readonly WebServiceDispatcher webServiceDispatcher;
        /// <summary>
        /// Caches answers per request type, keyed by type handle. The cache belongs to this
        /// instance, so replacing the dispatcher discards answers computed before initialization.
        /// </summary>
        private readonly ICacheDictionary<RuntimeTypeHandle, bool> isMessageQueueRequestCache = new CacheDictionary<RuntimeTypeHandle, bool>();

        internal IExecutionContextValidator Validator { get; }

        /// <summary>
        /// Only the shared fallback instance counts as uninitialized; any other provider, even
        /// another FallbackServiceRepositoryProvider, counts as initialized.
        /// </summary>
        internal bool IsInitialized => !ReferenceEquals(provider, FallbackServiceRepositoryProvider.Default);

        internal RequestDispatcher() : this(FallbackServiceRepositoryProvider.Default, null)
        {
        }

        internal RequestDispatcher(IServiceRepositoryProvider provider, IMessageQueueTableProvider? tableProvider)
        {
            this.provider             = provider ?? throw new ArgumentNullException(nameof(provider));
            // Validator is assigned before the sub-dispatchers because each of their constructors
            // throws on a null validator.
            Validator                 = provider as IExecutionContextValidator ?? ExecutionContextValidator.Default;
            localDispatcher           = new LocalDispatcher(Validator);
            // Without an explicit table provider, tables come from the repository provider through
            // a caching MessageQueueTableProvider.
            messageQueueDispatcher    = new MessageQueueDispatcher(tableProvider ?? new MessageQueueTableProvider(provider), Validator);
            webServiceDispatcher      = new WebServiceDispatcher(provider, Validator);
        }

        [SuppressMessage("Style", "IDE0072:Add missing cases")]
        internal ExecuteRequestResult<VoidResult> ExecuteProcedure<TRequest>(TRequest request, RequestCallingType callingType) where TRequest : RequestBase<TRequest>
        {
            // The resolved entry type picks the path; repositoryEntry is read only on the queue
            // and web service paths.
            var entryType = TryGetRepositoryEntry(request, true, out var repositoryEntry);
            switch (entryType)
            {
                case ServiceRepositoryEntryType.Local:
                    return localDispatcher.ExecuteProcedure(request, callingType);

                case ServiceRepositoryEntryType.MessageQueue:
                    var asyncRequest = messageQueueDispatcher.Enqueue(request, (IMessageQueueRepositoryEntry)repositoryEntry!, callingType);
                    // A queued procedure completes at once with VoidResult.Value, and the Id lets
                    // the caller track the queued row.
                    return new ExecuteRequestResult<VoidResult>(new ValueTask<VoidResult>(VoidResult.Value), asyncRequest.Id, true);

                case ServiceRepositoryEntryType.WebService:
                    return webServiceDispatcher.ExecuteProcedure(request, repositoryEntry!, callingType);

                default:
                    throw BasicExceptionBuilder.SwitchClauseDefaultError(entryType);
            }
        }

        /// <summary>
        /// Functions and messages share ExecuteFunctionCore and differ only in the web service call
        /// passed in.
        /// </summary>
        internal ExecuteRequestResult<TReply> ExecuteFunction<TRequest, TReply>(TRequest request, RequestCallingType callingType) where TRequest : RequestBase<TRequest, TReply>
            => ExecuteFunctionCore<TRequest, TReply>(request, callingType, webServiceDispatcher.ExecuteFunction<TRequest, TReply>);

        internal ExecuteRequestResult<TReply> ExecuteMessage<TRequest, TReply>(TRequest request, RequestCallingType callingType) where TRequest : RequestMessageBase<TRequest, TReply>
            => ExecuteFunctionCore<TRequest, TReply>(request, callingType, webServiceDispatcher.ExecuteMessage<TRequest, TReply>);

        /// <summary>
        /// A request has an entry whenever it resolves to anything other than Local.
        /// </summary>
        internal bool HasEntry(IRequestBase request) => TryGetRepositoryEntry(request, false, out _) != ServiceRepositoryEntryType.Local;

        internal TEntry? TryGetEntry<TEntry>(IRequestBase request) where TEntry : class, IServiceRepositoryEntry
        {
            TryGetRepositoryEntry(request, false, out var entry);
            // Gives null when no entry was found or when the entry is not a TEntry.
            return entry as TEntry;
        }

        internal bool IsMessageQueueRequest(Type requestType) => isMessageQueueRequestCache.GetValue(requestType.TypeHandle, IsMessageQueueRequestCore);

        internal string CreateMessageQueueRequest(string databaseName, int queueId, int priority, TimeSpan delay, string requestName, string methodName,
                                                  int parameterCount, string parameters, string objectType, string objectKey)
            => messageQueueDispatcher.CreateMessageQueueRequest(databaseName, queueId, priority, delay, requestName, methodName, parameterCount, parameters, objectType, objectKey);

        [SuppressMessage("Style", "IDE0072:Add missing cases")]
        private ExecuteRequestResult<TReply> ExecuteFunctionCore<TRequest, TReply>(TRequest request, RequestCallingType callingType,
                                                                                    Func<TRequest, IWebServiceRepositoryEntry, RequestCallingType, ExecuteRequestResult<TReply>> executeByWebService)
            where TRequest : IRequestBase
        {
            var entryType = TryGetRepositoryEntry(request, true, out var repositoryEntry);
            switch (entryType)
            {
                case ServiceRepositoryEntryType.Local:
                    return localDispatcher.ExecuteFunction<TRequest, TReply>(request, callingType);

                case ServiceRepositoryEntryType.MessageQueue:
                    var asyncRequest = messageQueueDispatcher.Enqueue(request, (IMessageQueueRepositoryEntry)repositoryEntry!, callingType);
                    // No reply exists yet for a queued function, so the result holds
                    // default(TReply), such as null for reference types or zero for numbers,
                    // beside the queue request Id.
                    return new ExecuteRequestResult<TReply>(new ValueTask<TReply>(default(TReply)!), asyncRequest.Id, false);

                case ServiceRepositoryEntryType.WebService:
                    // The cast throws if the entry resolved as WebService does not implement
                    // IWebServiceRepositoryEntry.
                    return executeByWebService(request, (IWebServiceRepositoryEntry)repositoryEntry!, callingType);

                default:
                    throw BasicExceptionBuilder.SwitchClauseDefaultError(entryType);
            }
        }

        /// <summary>
        /// Before initialization this always gives false, and that false is cached by this
        /// dispatcher only.
        /// </summary>
        private bool IsMessageQueueRequestCore(RuntimeTypeHandle requestTypeHandle) => IsInitialized && provider.IsMessageQueueRequest(Type.GetTypeFromHandle(requestTypeHandle));
    }
}
