/*
 * Delegate type that takes an entity of TEntity and returns one of its EntityReference<TRefEntity>
 * values; it is hidden from editor browsing.
 */
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public delegate BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> ReferenceGetter<TEntity, TData, TRefEntity>(TEntity entity)
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TRefEntity : class, IBusinessEntity;
}
