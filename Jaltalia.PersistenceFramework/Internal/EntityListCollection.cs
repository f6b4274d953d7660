/*
 * Keeps, for each entity type, a context-aware cache of the entity lists over data type TData, and
 * routes adds, lookups, row-list change events and unexpected context disposals to those caches.
 * Caches are created on first use for a type.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EntityListCollection<TData> : ConcurrentDictionary<RuntimeTypeHandle, IContextAwareCache<IBusinessEntityList<TData>>>
        where TData : class, new()
    {
        internal bool HasItems => this.Values.Any(cache => cache.HasItems);

        private IContextAwareCache<IBusinessEntityList<TData>> GetEntityLists(Type type)
        {
            // GetOrAdd creates an empty cache for a type on first access, so Remove and TryGetItem
            // can also create one.
            return this.GetOrAdd(type.TypeHandle, dummy => DataCache.CreateContextAwareCache<IBusinessEntityList<TData>>());
        }

        internal void ContextUnexpectedDisposed(DataContextBase context)
        {
            foreach (IContextAwareCache<IBusinessEntityList<TData>> cache in this.Values)
            {
                cache.ContextUnexpectedDisposed(context);
            }
        }

        internal void Add<TEntity>(EntityListImplementation<TEntity, TData> entityList)
            where TEntity : class, IBusinessEntity<TData>
        {
            this.GetEntityLists(typeof(TEntity)).Add(entityList);
        }

        internal void Remove(IBusinessEntityList<TData> entityList)
        {
            this.GetEntityLists(entityList.EntityType).Remove(entityList);
        }

        /// <summary>
        /// Every cache is searched, and each list whose controller is the sender gets the event.
        /// </summary>
        internal void RowListChanged(IRowListController<TData> sender, NotifyCollectionChangedEventArgs args)
        {
            foreach (IContextAwareCache<IBusinessEntityList<TData>> cache in this.Values)
            {
                foreach (IBusinessEntityList<TData> list in cache.Where(list => list.Controller == sender))
                {
                    list.RowListChanged(sender, args);
                }
            }
        }

        /// <summary>
        /// A list found for the context that is not the expected implementation for TEntity raises
        /// an exception rather than returning false.
        /// </summary>
        internal bool TryGetItem<TEntity>(DataContextBase context, [MaybeNullWhen(false), NotNullWhen(true)] out EntityListImplementation<TEntity, TData>? result)
            where TEntity : class, IBusinessEntity<TData>
        {
            if (this.GetEntityLists(typeof(TEntity)).TryGetItem(context, out IBusinessEntityList<TData>? someResult))
            {
                result = someResult as EntityListImplementation<TEntity, TData>;
                if (result == null)
                {
                    throw ExceptionBuilder.WrongBusinessObjectType<TEntity, TData>(someResult.EntityType);
                }

                return true;
            }

            result = null;
            return false;
        }
    }
}
