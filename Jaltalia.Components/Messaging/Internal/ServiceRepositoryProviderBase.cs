/*
 * Base for repository providers that hold a fixed set of entries keyed by request name. The
 * constructor keeps only active entries and creates one session token per distinct subdomain, so
 * requests of the same subdomain share a token. Lookups use the request type's FullName, so an
 * entry's RequestName must match it exactly. Request tables are read from the database as the
 * empty result of the queue table query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Collections.Generic;
using Jaltalia.Data;
using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging.Internal
{
    public abstract class ServiceRepositoryProviderBase : IServiceRepositoryProvider
    {
        /// <summary>
        /// SelectAllRequest ends with a line break, so appending the filter yields a valid
        /// statement. The always-false condition returns the columns with no rows.
        /// </summary>
        private const string selectEmptyRequest = SelectAllRequest + "where  0 = 1";

        public const string SelectAllRequest = @"select R.ID,
       R.QUEUEID,
       R.PRIORITY,
       R.REQUESTNAME,
       R.METHOD,
       R.PARAMCOUNT,
       R.PARAMETERS,
       R.REQUESTMETADATA,
       R.SCHEDULEDATE,
       R.STATE,
       R.STARTDATE,
       R.ENDDATE,
       R.ERRORCODE,
       R.RESULT,
       R.OBJECTTYPE,
       R.OBJECTKEY,
       R.PARENTID,
       R.RETRYNUMBER,
       R.NDAT,
       R.NUSER,
       R.LDAT,
       R.LUSER,
       R.OWNERID
from   IT.REQUESTS2 R
";

        private readonly IDictionary<string, IServiceRepositoryEntry> entries;
        private readonly IDictionary<string, WcfSessionToken> sessionTokens;

        protected ServiceRepositoryProviderBase(IEnumerable<IServiceRepositoryEntry> entries)
        {
            // ToDictionary throws if two active entries share a RequestName or if a name is null.
            this.entries = entries.Where(entry => entry.IsActive).ToDictionary(entry => entry.RequestName!);
            // Entries without a subdomain share the key string.Empty. GetSessionToken makes the
            // same substitution, so every known entry finds its token.
            sessionTokens = this.entries.Values.Select(entry => entry.SubdomainName ?? string.Empty).Distinct().ToDictionary(name => name, name => WcfSessionToken.Create());
        }

        protected internal virtual DataTable CreateRequestTable(string databaseName)
            => new JaltaliaConnection(databaseName).QueryData(sqlCommand: selectEmptyRequest);

        public bool IsMessageQueueRequest(Type requestType)
        {
            if (requestType is null)
            {
                throw new ArgumentNullException(nameof(requestType));
            }

            return entries.TryGetValue(requestType.FullName!, out var entry) && entry is IMessageQueueRepositoryEntry;
        }

        public bool TryGetEntry(IRequestBase request, [MaybeNullWhen(false)] [NotNullWhen(true)] out IServiceRepositoryEntry? entry)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return entries.TryGetValue(request.GetType().FullName!, out entry);
        }

        /// <summary>
        /// The interface call forwards to the protected virtual method, so subclasses can replace
        /// how tables are read.
        /// </summary>
        DataTable IServiceRepositoryProvider.CreateRequestTable(string databaseName) => CreateRequestTable(databaseName);

        public virtual WcfSessionToken DefaultSessionToken => WcfSessionToken.Neutral;

        public virtual WcfSessionToken GetSessionToken(IRequestBase request)
        {
            if (!TryGetEntry(request, out var entry))
            {
                // A request with no entry gets the default token.
                return DefaultSessionToken;
            }

            return sessionTokens[entry.SubdomainName ?? string.Empty];
        }
    }
}
