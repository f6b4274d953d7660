using Jaltalia.Collections.Concurrent;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Mocks.Messaging
{
    /// <summary>
    /// Provides base functionality for mocking services.
    /// </summary>
    public abstract class ServiceMockBase
    {
        /// <summary>
        /// Cleanup replaces this queue rather than emptying it. A queue reference a test took
        /// earlier keeps its old contents and no longer affects the mock.
        /// </summary>
        internal ConcurrentQueue<Exception> ExceptionsToThrowCore { get; private set; } = new ConcurrentQueue<Exception>();

        internal bool IsEnabledCore { get; set; }

        /// <summary>
        /// Each closed generic mock type calls this once, from its static field, so it gets exactly
        /// one registered default instance.
        /// </summary>
        internal static TMock CreateDefaultInstance<TMock>() where TMock : ServiceMockBase
        {
            TMock mock = MockFactory.CreateInstance<TMock>();
            mock.InitializeDefaultInstance();
            return mock;
        }

        /// <summary>
        /// The non-generic Cleanup reaches every default instance through this set. A mock type
        /// whose default instance has not been created yet is not in it.
        /// </summary>
        private static readonly ConcurrentHashSet<ServiceMockBase> defaultInstances = new ConcurrentHashSet<ServiceMockBase>();

        internal virtual void InitializeDefaultInstance()
        {
            ExceptionsToThrowCore = new ConcurrentQueue<Exception>();
            // TryAdd ignores an instance that is already present, so initializing again does not
            // register it twice.
            defaultInstances.TryAdd(this);
        }

        /// <summary>
        /// Cleans up the mock instances and restores default settings.
        /// </summary>
        protected virtual void CleanupCore()
        {
            // After cleanup the mock is disabled, and CanHandle reports it as not responsible
            // until Initialize is called.
            IsEnabledCore = false;
            ExceptionsToThrowCore = new ConcurrentQueue<Exception>();
        }

        /// <summary>
        /// Restores all to its default values.
        /// </summary>
        public static void Cleanup()
        {
            foreach (ServiceMockBase instance in defaultInstances)
            {
                instance.CleanupCore();
            }
        }
    }

    /// <summary>
    /// Provides base functionality for mocking services.
    /// </summary>
    [SuppressMessage("Style", "KR1014:Service classes must end with 'Service'", Justification = "Not a service.")]
    [SuppressMessage("Style", "KR1011:Services should not have instance-fields", Justification = "There will only be one instance.")]
    [SuppressMessage("Design", "CA1000:Do not declare static members on generic types")]
    [SuppressMessage("Design", "CA1005:Avoid excessive parameters on generic types")]
    public abstract class ServiceMockBase<TMock, TRequest, TReply> : ServiceMockBase, IServlet<TRequest, TReply>
        where TMock : ServiceMockBase<TMock, TRequest, TReply>
        where TRequest : IRequestBase
    {
        /// <summary>
        /// All static members read this one instance. Execute and CanHandle on any other instance
        /// also record into it and check its IsEnabled.
        /// </summary>
        private static readonly TMock defaultInstance = CreateDefaultInstance<TMock>();
        private ConcurrentQueue<TRequest> executedRequests = new ConcurrentQueue<TRequest>();
        private ConcurrentQueue<TReply> replies = new ConcurrentQueue<TReply>();

        internal override void InitializeDefaultInstance()
        {
            // The base call replaces the exception queue and registers this instance; then the
            // request and reply queues start empty.
            base.InitializeDefaultInstance();
            executedRequests = new ConcurrentQueue<TRequest>();
            replies = new ConcurrentQueue<TReply>();
        }

        /// <summary>
        /// Gets all requests that were sent to this mock instance.
        /// </summary>
        public static ConcurrentQueue<TRequest> ExecutedRequests => defaultInstance.executedRequests;

        /// <summary>
        /// Gets the last request that was sent to this mock instance.
        /// </summary>
        public static TRequest? LastRequest => ExecutedRequests.ToArray().LastOrDefault();

        /// <summary>
        /// Gets all replies that were send in response to a request.
        /// </summary>
        public static ConcurrentQueue<TReply> Replies => defaultInstance.replies;

        /// <summary>
        /// Gets the last reply that was send in response to a request.
        /// </summary>
        public static TReply? LastReply => Replies.ToArray().LastOrDefault();

        /// <summary>
        /// Gets or sets whether this instance is enabled. If not, requests will not be handled by this mock.
        /// </summary>
        public static bool IsEnabled
        {
            get => defaultInstance.IsEnabledCore;
            set => defaultInstance.IsEnabledCore = value;
        }

        /// <summary>
        /// Gets exceptions to throw.
        /// </summary>
        public static ConcurrentQueue<Exception> ExceptionsToThrow => defaultInstance.ExceptionsToThrowCore;

        /// <summary>
        /// Restores the instance to its default values.
        /// </summary>
        public static new void Cleanup()
        {
            // This hides the base Cleanup and resets only this mock type. ServiceMockBase.Cleanup
            // resets every registered mock.
            defaultInstance.CleanupCore();
        }

        /// <summary>
        /// Restores the instance to its default values and sets <see cref="IsEnabled"/>.
        /// </summary>
        public static void Initialize()
        {
            // CleanupCore sets IsEnabled to false, so it has to run before IsEnabled is set to
            // true.
            defaultInstance.CleanupCore();
            IsEnabled = true;
        }

        /// <summary>
        /// Restores the instance to its default values except <see cref="IsEnabled"/>.
        /// </summary>
        protected override void CleanupCore()
        {
            // The base clears the exception queue and the enabled flag before this type's request
            // and reply queues are replaced.
            base.CleanupCore();
            executedRequests = new ConcurrentQueue<TRequest>();
            replies = new ConcurrentQueue<TReply>();
        }

        /// <summary>
        /// Gets whether this servlet instance can handle the specified request.
        /// </summary>
        public virtual ServletResponsibility CanHandle(TRequest request)
        {
            // Simulate the local-service-repository
            if (!IsEnabled)
            {
                return ServletResponsibility.IsNotResponsible;
            }
            else
            {
                // Returning IsMockObject marks this servlet as a mock that handles the request.
                return ServletResponsibility.IsMockObject;
            }
        }

        /// <summary>
        /// Executes the request and returns a reply.
        /// </summary>
        public TReply Execute(TRequest request)
        {
            // The request is recorded before ExecuteCore runs, so it stays recorded even if
            // ExecuteCore or a queued exception throws.
            ExecutedRequests.Enqueue(request);

            // ExecuteCore runs before the queued exception is checked, so its side effects happen
            // even when an exception is then thrown.
            TReply result = ExecuteCore(request);

            // Each call takes at most one queued exception, in queue order. When one is thrown, no
            // reply is recorded.
            if (ExceptionsToThrow.TryDequeue(out Exception? exceptionToThrow))
            {
                throw exceptionToThrow;
            }
            // The reply can be null or default when ExecuteCore is not overridden.
            Replies.Enqueue(result);
            return result;
        }

        /// <summary>
        /// When overridden in a derived class, implements the functionality of <see cref="Execute(TRequest)"/>.
        /// </summary>
        protected virtual TReply? ExecuteCore(TRequest request)
        {
            return default;
        }
    }
}
