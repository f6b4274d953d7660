/*
 * Refresh queries collect context-aware controllers through Add. The subquery form reports its
 * controller count and whether it is aggregated, and stores results together with lock infos keyed
 * by LockKey.
 */
using System.Collections.Generic;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IRefreshQuery : IObjectQuery
    {
        bool Add(IContextAwareController controller);
    }

    internal interface IRefreshSubquery : IRefreshQuery, IObjectQuery
    {
        int ControllerCount { get; }
        bool IsAggregated { get; }

        void StoreQueryResult(IDictionary<LockKey, LockInfo> lockInfos);
    }
}
