/*
 * Per-table cache contract. It identifies the table and database, reports master, setup,
 * tenant-aware and aggregated status, and supplies the cache and its lock provider. It also
 * clears, invalidates, collects garbage, handles an unexpectedly disposed context, creates refresh
 * and reconcile queries, and updates lock info.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ITableCache
    {
        ICache Cache { get; }
        DatabaseDetails DatabaseInfo { get; }
        bool HasMetaData { get; }
        TableIdentifier Identifier { get; }
        bool IsAggregated { get; }
        bool IsMaster { get; }
        bool IsSetup { get; }
        bool IsTenantAware { get; }
        ISlimLockProvider LockProvider { get; }

        void Clear(bool dropIndexes);
        IEnumerable<IContextAwareController> Invalidate();
        void CollectGarbage();
        void ContextUnexpectedDisposed(DataContext context);
        IRefreshSubquery CreateRefreshQuery();
        IReconcileQuery CreateReconcileQuery();
        /// <summary>
        /// displayName is non-null exactly when true is returned; key values come as a params array
        /// of strings.
        /// </summary>
        bool TryGetDisplayName([MaybeNullWhen(false)][NotNullWhen(true)] out string displayName, params string[] dbKeyValues);
        void UpdateLockInfo(IDictionary<LockKey, LockInfo> lockInfos);
        IEnumerable<string> GetColumnDisplayNames(IEnumerable<string> databaseFieldNames);
    }
}
