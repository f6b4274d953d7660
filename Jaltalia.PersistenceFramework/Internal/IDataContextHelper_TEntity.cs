/*
 * Typed loading operations for one entity type over a DataContextBase. It can fetch all entities,
 * or one entity by key parts with an option to bypass the cache. It can also fetch lists by
 * primary keys or by a key matched on given fields, and fetch a batch of lists for several keys.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IDataContextHelper<TEntity> : IDataContextHelper
        where TEntity : class, IBusinessEntity
    {
        ITableCache TableCache { get; }
        BusinessEntityList<TEntity> GetAll(DataContextBase context);
        TEntity GetEntity(object[] keyParts, DataContextBase context, bool bypassCache);
        /// <summary>
        /// The nullability attributes mean entity is non-null exactly when true is returned; the
        /// same holds for result in the other overload.
        /// </summary>
        bool TryGetEntity(object[] keyParts, DataContextBase context, bool bypassCache, [MaybeNullWhen(false)][NotNullWhen(true)] out TEntity entity);
        IList<TEntity> GetList(ICollection<EntityKey> primaryKeys, DataContextBase context);
        IList<TEntity> GetList(DataTable primaryKeys, DataContextBase context);
        BusinessEntityList<TEntity> GetList(EntityKey key, DataContextBase context, params IMemberInfo[] keyFields);

        IList<BusinessEntityList<TEntity>> GetLists(IList<EntityKey> keys,
            DataContextBase context, params IMemberInfo[] keyFields);

        bool TryGetEntity(TEntity entity, DataContextBase context, [MaybeNullWhen(false)][NotNullWhen(true)] out TEntity result);
    }
}
