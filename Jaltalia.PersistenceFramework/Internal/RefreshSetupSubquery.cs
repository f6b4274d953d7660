/*
 * Refreshes the setup cache of one data type through the row list controller taken from that
 * cache. Its query parameters come from that controller. Results are written to TableCache<TData>
 * between BeginRefresh and EndRefresh. On failure, EndRefresh receives false and the exception is
 * rethrown.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;

    using Jaltalia.Data.Interfaces;
    using Jaltalia.Locking;

    internal sealed class RefreshSetupSubquery<TData> : ObjectQueryBase<TData>, IRefreshSubquery
        where TData : class, new()
    {
        private readonly IContextAwareController rowList;

        internal RefreshSetupSubquery(ISetupCache cache)
            : base(false)
        {
            Check.Argument(cache, nameof(cache));

            this.rowList = cache.Rows;
        }

        /// <summary>
        /// This subquery only ever has the one row list controller.
        /// </summary>
        int IRefreshSubquery.ControllerCount => 1;

        bool IRefreshSubquery.IsAggregated => PersistenceInfo<TData>.IsAggregated;

        public void StoreQueryResult(IDictionary<LockKey, LockInfo> lockInfos)
        {
            // BeginRefresh is called before the try, so if it throws, EndRefresh is not called.
            this.rowList.BeginRefresh();

            try
            {
                TableCache<TData>.UpdateCache(this.QueryResult, lockInfos, true);
                this.rowList.EndRefresh(true, lockInfos);
            }
            catch (Exception)
            {
                this.rowList.EndRefresh(false, lockInfos);

                throw;
            }
        }

        /// <summary>
        /// This never accepts another controller, so RefreshQuery.Add reports false for this cache.
        /// </summary>
        bool IRefreshQuery.Add(IContextAwareController controller) => false;

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters)
            => this.rowList.AppendQueryParameters(parameters);

        /// <summary>
        /// With this overload, both the cache update and EndRefresh receive null lock infos.
        /// </summary>
        void IObjectQuery.StoreQueryResult() => this.StoreQueryResult(null);
    }
}
