/*
 * Groups entities by the table cache of their controller, keeping one reconcile query for each
 * cache. It runs all of them through DataCache in one execution, stores each result, and reports
 * whether every group can be reconciled.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class ReconcileQuery : MultiTableQueryBase<IReconcileQuery>
    {
        internal ReconcileQuery(List<IBusinessEntity> entities) => entities.ForEach(this.Add);

        private void Add(IBusinessEntity entity)
        {
            // Both casts throw if the entity or its controller does not implement the expected
            // interface.
            var tableCache = ((IContextAwareController)((IRowManagerControlled)entity).Controller).TableCache;

            if (!this.TryGetItem(tableCache, out var item))
            {
                this.Add(item = tableCache.CreateReconcileQuery());
            }

            item.Add(entity);
        }

        internal bool Execute()
        {
            DataCache.ExecuteQuery(this).StoreQueryResult();

            // With no groups, All returns true.
            return this.All(query => query.CanBeReconciled);
        }

        public sealed override void StoreQueryResult()
        {
            foreach (var query in this)
            {
                query.StoreQueryResult();
            }
        }
    }
}
