/*
 * Describes one execution of a request: the request, calling type, direction, where it runs, its
 * metadata and optional repository, dispatcher, cancellation and logging collaborators. Each
 * instance gets a process-wide increasing Id. When metadata is passed in, the current
 * OperationContext is captured, and the local endpoint and remote IP are derived from it. Local
 * executions take as OwnerId the DatabaseId of the execution ServiceMonitor currently tracks.
 */
using Jaltalia.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Jaltalia.Messaging.Internal
{
    public sealed class RequestExecutionInfo
    {
        /// <summary>
        /// Shared by all instances and advanced with Interlocked, so concurrent constructions get
        /// distinct Ids; the first one is 1.
        /// </summary>
        private static int idGenerator;

        private IPAddress remoteAddress;

        public IRequestBase Request { get; }

        public string Name { get; }

        public RequestMetadata Metadata { get; } = RequestMetadata.Empty;

        internal RequestCallingType CallingType { get; }

        public RequestExecutionDirection Direction { get; }

        public ServiceRepositoryEntryType ExecutionType { get; }

        public int Id { get; }

        [CLSCompliant(false)]
        public OperationContext OperationContext { get; }

        [CLSCompliant(false)]
        public EndpointAddress LocalAddress => GetLocalAddress();

        /// <summary>
        /// Cached after the first read; the IPAddress.None fallback is non-null, so a failed lookup
        /// is not repeated.
        /// </summary>
        public IPAddress RemoteAddress => remoteAddress ?? (remoteAddress = GetRemoteAddress());

        public string DatabaseId { get; }

        public string OwnerId { get; }

        internal IServiceRepositoryEntry RepositoryEntry { get; }

        internal object Dispatcher { get; }

        internal IServerCancellationWrapper CancellationWrapper { get; }

        internal IMethodLogger MethodLogger { get; }

        /// <summary>
        /// Has no request, so its Name is "&lt;Empty&gt;"; it takes an Id when the class is
        /// initialised.
        /// </summary>
        internal static RequestExecutionInfo Empty { get; } = new RequestExecutionInfo(null, RequestCallingType.Sync, RequestExecutionDirection.Outbound, ServiceRepositoryEntryType.Local, RequestMetadata.Empty);

        internal RequestExecutionInfo(IRequestBase request, RequestCallingType callingType, RequestExecutionDirection direction, ServiceRepositoryEntryType executionType, RequestMetadata metadata = null, IServiceRepositoryEntry repositoryEntry = null, object dispatcher = null, IServerCancellationWrapper cancellationWrapper = null, IMethodLogger methodLogger = null, string name = null, string databaseId = null)
        {
            Request = request;
            CallingType = callingType;
            ExecutionType = executionType;
            Direction = direction;
            // A null argument builds fresh metadata, which inherits tracking from the execution
            // currently running.
            Metadata = metadata ?? new RequestMetadata();
            RepositoryEntry = repositoryEntry;
            Dispatcher = dispatcher;
            CancellationWrapper = cancellationWrapper;
            MethodLogger = methodLogger;
            // Example: with no name and a request of type Foo, Name is Foo's full name; with no
            // request either, it is "<Empty>".
            Name = name ?? request?.GetType()?.FullName ?? "<Empty>";
            DatabaseId = databaseId;
            Id = Interlocked.Increment(ref idGenerator);

            // Only explicitly passed metadata captures the context, so with null metadata
            // RemoteAddress gives IPAddress.None and LocalAddress gives null.
            if (metadata != null)
                OperationContext = OperationContext.Current;

            // Null when ServiceMonitor tracks no current execution.
            if (ExecutionType == ServiceRepositoryEntryType.Local)
                OwnerId = ServiceMonitor.CurrentExecutionInfo?.DatabaseId;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public RequestExecutionInfo(IRequestBase request, RequestExecutionDirection direction, ServiceRepositoryEntryType executionType) : this(request, RequestCallingType.Sync, direction, executionType)
        {

        }

        public override string ToString() => $"Request {Id} - TrackingId: {Metadata?.TrackingId} - LanguageId: {Metadata?.LanguageId}";

        [SuppressMessage("Style", "IDE0018:Inline variable declaration", Justification = "Erst mit VS2022")]
        private IPAddress GetRemoteAddress()
        {
            object value = null;
            // Looks the remote endpoint property up by its full type name and parses its address
            // string; any failed step, such as a host name that is not an IP, gives
            // IPAddress.None.
            if (OperationContext?.IncomingMessageProperties?.TryGetValue(typeof(RemoteEndpointMessageProperty).FullName, out value) == true &&
                value is RemoteEndpointMessageProperty remoteEndpointProperty &&
                IPAddress.TryParse(remoteEndpointProperty.Address, out IPAddress ipAddress))
                return ipAddress;

            return IPAddress.None;
        }

        private EndpointAddress GetLocalAddress() => OperationContext?.Channel?.LocalAddress;
    }
}
