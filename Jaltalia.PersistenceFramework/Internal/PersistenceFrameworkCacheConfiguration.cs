using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Public entry point for clearing, flagging obsolete and invalidating the entity caches.
    /// </summary>
    public sealed class PersistenceFrameworkCacheConfiguration
    {
        internal PersistenceFrameworkCacheConfiguration()
        {
        }

        public bool AutoRefreshTransactionalData { get; set; }

        /// <summary>
        /// Removes all cached transactional data (<c>IBusinessEntity</c>)
        /// </summary>
        /// <param name="dropIndexes">Indicates if the cache key values also need to be dropped.</param>
        public void Clear(bool dropIndexes) => DataCache.Clear(dropIndexes);

        /// <summary>
        /// Flags all master entities cache (<c>IMasterEntity</c>) as obsolete
        /// </summary>
        public void RefreshMasterEntities() => DataCache.RefreshMasterEntities();

        /// <summary>
        /// Flags all setup entities cache (<c>ISetupEntity</c>) as obsolete
        /// </summary>
        public void RefreshSetups() => DataCache.RefreshSetups();

        /// <summary>
        /// Invalidates the cached entities for the given keys.
        /// </summary>
        /// <param name="keys">The keys of the entities to invalidate.</param>
        /// <param name="keyFields">The fields the key values belong to.</param>
        /// <param name="immediateRefresh">true to start refreshing the invalidated cache entities immediately.</param>
        public Task Invalidate<TEntity>(IList<EntityKey> keys, IList<Jaltalia.IMemberInfo> keyFields, bool immediateRefresh = false) where TEntity : class, IBusinessEntity =>
            InvalidateCore(typeof(TEntity), keys, keyFields, () => DataContextHelper<TEntity>.Helper, immediateRefresh);

        /// <summary>
        /// Invalidates the cached entities for the given keys.
        /// </summary>
        /// <param name="entityType">Must be an <c>IBusinessEntity</c> type.</param>
        /// <param name="keys">The keys of the entities to invalidate.</param>
        /// <param name="keyFields">The fields the key values belong to.</param>
        /// <param name="immediateRefresh">true to start refreshing the invalidated cache entities immediately.</param>
        public Task Invalidate(Type entityType, IList<EntityKey> keys, IList<Jaltalia.IMemberInfo> keyFields, bool immediateRefresh = false)
        {
            Check.TypeIs<IBusinessEntity>(entityType);

            return InvalidateCore(entityType, keys, keyFields, () => DataContextHelper.GetHelper(entityType), immediateRefresh);
        }

        /// <summary>
        /// The marker interfaces themselves select a whole cache group, so keys and keyFields are
        /// ignored for them.
        /// </summary>
        private static Task InvalidateCore(Type entityType, IList<EntityKey> keys, IList<Jaltalia.IMemberInfo> keyFields, Func<IDataContextHelper> getHelper, bool immediateRefresh)
        {
            IEnumerable<IContextAwareController> lookupControllers;
            if (entityType == typeof(IBusinessEntity))
            {
                lookupControllers = DataCache.Invalidate();
            }
            else if (entityType == typeof(ISetupEntity))
            {
                lookupControllers = DataCache.InvalidateSetupEntities();
            }
            else if (entityType == typeof(IMasterEntity))
            {
                lookupControllers = DataCache.InvalidateMasterEntities();
            }
            else
            {
                lookupControllers = getHelper().Invalidate(keys, keyFields);
            }

            // The non-short-circuit & always registers the controllers first; a background refresh
            // starts only if any were registered and immediateRefresh is set.
            return RefreshHelper.RegisterForNextRefresh(lookupControllers) > 0 & immediateRefresh ? Task.Run(() => RefreshHelper.ExecuteRefresh(false)) : Task.CompletedTask;
        }
    }
}
