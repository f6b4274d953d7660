/*
 * Supplies empty request tables per database name. The first call for a name asks the repository
 * provider for its table and caches it. Every call returns a Clone of the cached table, which
 * copies the schema but no rows, so each enqueue fills its own copy and callers never add rows to
 * the cached one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Data;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    internal class MessageQueueTableProvider : IMessageQueueTableProvider
    {
        private readonly IServiceRepositoryProvider repositoryProvider;
        private readonly ICacheDictionary<string, DataTable> cache = new CacheDictionary<string, DataTable>();

        internal MessageQueueTableProvider(IServiceRepositoryProvider repositoryProvider)
        {
            this.repositoryProvider = repositoryProvider;
        }

        public DataTable CreateTable(string databaseName) => cache.GetValue(databaseName, CreateTableCore).Clone();

        private DataTable CreateTableCore(string databaseName) => repositoryProvider.CreateRequestTable(databaseName);
    }
}
