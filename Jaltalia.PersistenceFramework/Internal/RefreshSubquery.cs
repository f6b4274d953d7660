/*
 * Refreshes rows of one data type for a set of controllers. In Prepare, each controller adds its
 * parameters to one reused list. When results are stored, every controller is put into refresh
 * mode, the cache is updated, and every controller is then ended with success or failure. The
 * parameters reported after consolidation are kept for diagnostics.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Jaltalia.Data.Interfaces;
    using Jaltalia.Locking;

    internal sealed class RefreshSubquery<TData> : ObjectQueryBase<TData>, IRefreshSubquery, IObjectQueryDebug, IEnumerable<IContextAwareController>
        where TData : class, new()
    {
        private readonly HashSet<IContextAwareController> controllers = new HashSet<IContextAwareController>();
        /// <summary>
        /// This list is cleared and refilled on each Prepare.
        /// </summary>
        private readonly ICollection<QueryObjectsParameter> tempParameters = new List<QueryObjectsParameter>();
        /// <summary>
        /// It starts empty, so QueryParameters reports tempParameters until consolidation is
        /// reported.
        /// </summary>
        private ICollection<QueryObjectsParameter> consolidatedParameters = Array.Empty<QueryObjectsParameter>();

        internal RefreshSubquery()
            : base(false)
        {
        }

        public int ControllerCount => this.controllers.Count;

        bool IRefreshSubquery.IsAggregated => PersistenceInfo<TData>.IsAggregated;

        public void StoreQueryResult(IDictionary<LockKey, LockInfo> lockInfos)
        {
            // All controllers begin refreshing before the update. A BeginRefresh that throws
            // happens outside the try, so no EndRefresh follows.
            foreach (var controller in this.controllers)
                controller.BeginRefresh();

            try
            {
                TableCache<TData>.UpdateCache(this.QueryResult, lockInfos, true);

                foreach (var controller in this.controllers)
                    controller.EndRefresh(true, lockInfos);
            }
            catch (Exception)
            {
                // On failure, every controller is ended with false, and then the exception is
                // rethrown.
                foreach (var controller in this.controllers)
                    controller.EndRefresh(false, lockInfos);

                throw;
            }
        }

        bool IRefreshQuery.Add(IContextAwareController controller)
            => !this.controllers.Any(item => item.Contains(controller))
               && this.controllers.Add(controller);

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters)
        {
            this.tempParameters.Clear();

            foreach (var controller in this.controllers)
                controller.AppendQueryParameters(this.tempParameters);

            parameters.Add(this.tempParameters);
        }

        public override void StoreQueryResult() => this.StoreQueryResult(null);

        void IObjectQueryDebug.NotifyAfterConsolidation(ICollection<QueryObjectsParameter> parameters)
        {
            // This stores the collection reference, and QueryParameters prefers it once it is not
            // empty.
            this.consolidatedParameters = parameters;
            var debug = this.consolidatedParameters.ToString(";");
        }

        IEnumerator<IContextAwareController> IEnumerable<IContextAwareController>.GetEnumerator()
            => this.controllers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.controllers.GetEnumerator();

        IEnumerable<QueryObjectsParameter> IObjectQueryDebug.QueryParameters
        {
            get
            {
                // The consolidated parameters are used when there are any. Otherwise the
                // parameters from the last Prepare are used.
                return this.consolidatedParameters.Any()
                           ? this.consolidatedParameters
                           : this.tempParameters;
            }
        }
    }
}
