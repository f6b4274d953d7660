/*
 * Base for per-entity hooks on delete, insert and update; every hook does nothing unless
 * overridden.
 */
using Jaltalia.Annotations;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    public abstract class Trigger<TEntity> : ITrigger
        where TEntity : class, IBusinessEntity, new()
    {
        /// <summary>
        /// The attribute marks these overrides as free to skip the base call, since the base bodies
        /// are empty.
        /// </summary>
        [MayOmitBaseMethodCall]
        protected internal virtual void OnDelete(TEntity entityToDelete, DataContext deletingContext) { }

        [MayOmitBaseMethodCall]
        protected internal virtual void OnInsert(TEntity newEntity) { }

        [MayOmitBaseMethodCall]
        protected internal virtual void OnUpdate(TEntity originalEntity, TEntity updatedEntity) { }
    }
}
