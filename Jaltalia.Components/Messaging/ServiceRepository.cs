/*
 * Exposes the process-wide request dispatcher. It starts with a dispatcher over the fallback
 * provider. Initialize replaces it with one built on the given provider, and Cleanup replaces it
 * with a fresh fallback dispatcher, so IsInitialized turns false again. Each replacement creates a
 * new dispatcher, so caches held by the old one are dropped.
 */
using System;
using System.ComponentModel;
using Jaltalia.Messaging.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Messaging
{
    public static class ServiceRepository
    {
        internal static RequestDispatcher Dispatcher { get; private set; } = new RequestDispatcher();

        /// <summary>
        /// No table provider is passed, so queue tables come from the given provider through the
        /// default caching table provider.
        /// </summary>
        public static void Initialize(IServiceRepositoryProvider provider) => Initialize(provider, null);

        internal static void Initialize(IServiceRepositoryProvider provider, IMessageQueueTableProvider tableProvider)
        {
            if (provider is null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            Dispatcher = new RequestDispatcher(provider, tableProvider);
        }

        public static void Cleanup()
        {
            Dispatcher = new RequestDispatcher();
        }
        
        public static bool IsInitialized => Dispatcher.IsInitialized;

        public static bool HasEntry(IRequestBase request) => Dispatcher.HasEntry(request);

        public static TEntry? TryGetEntry<TEntry>(IRequestBase request) where TEntry : class, IServiceRepositoryEntry => Dispatcher.TryGetEntry<TEntry>(request);

        /// <summary>
        /// Writes a queue row from raw values, without routing, request validation or transaction
        /// context.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string CreateMessageQueueRequest(string databaseName, int queueId, int priority, TimeSpan delay, string requestName, string methodName,
                                                       int parameterCount, string parameters, string objectType, string objectKey)
            => Dispatcher.CreateMessageQueueRequest(databaseName, queueId, priority, delay, requestName, methodName, parameterCount, parameters, objectType, objectKey);
    }
}
