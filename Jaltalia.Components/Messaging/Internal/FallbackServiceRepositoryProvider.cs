/*
 * Acts as the provider in effect before a repository is configured. It holds no entries, so
 * TryGetEntry reports no entry for any non-null request. Message queue membership is read from
 * ExecutionContextAttribute alone. The request table is an in-memory schema tagged with its
 * target, and every request gets the neutral session token.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Reflection;
using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging.Internal
{
    public class FallbackServiceRepositoryProvider : IServiceRepositoryProvider
    {
        /// <summary>
        /// RequestDispatcher compares its provider against this instance by reference to tell
        /// whether it was initialized.
        /// </summary>
        internal static IServiceRepositoryProvider Default { get; } = new FallbackServiceRepositoryProvider();

        public virtual bool IsMessageQueueRequest(Type requestType)
            => requestType.GetCustomAttributes<ExecutionContextAttribute>(false).Any(attribute => attribute.ExecutionType == ServiceRepositoryEntryType.MessageQueue);

        public virtual bool TryGetEntry(IRequestBase request, [MaybeNullWhen(false)] [NotNullWhen(true)] out IServiceRepositoryEntry? entry)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            entry = null;
            return false;
        }

        public virtual DataTable CreateRequestTable(string databaseName)
        {
            // The extended properties name the database, schema and table the rows belong to,
            // matching the IT.REQUESTS2 table queried by the SQL-based provider base.
            var result = AsyncRequest.CreateRequestTable();
            result.ExtendedProperties["DatabaseName"] = databaseName;
            result.ExtendedProperties["SchemaName"] = "IT";
            result.ExtendedProperties["TableName"] = "REQUESTS2";
            return result;
        }

        public virtual WcfSessionToken DefaultSessionToken => WcfSessionToken.Neutral;

        public virtual WcfSessionToken GetSessionToken(IRequestBase request) => DefaultSessionToken;
    }
}
