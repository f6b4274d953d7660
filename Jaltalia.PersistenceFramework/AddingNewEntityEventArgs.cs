/*
 * Abstract event data for adding a new entity to a BusinessEntityList. It carries the owning list,
 * exposes the new entity and its key as settable, and offers a generic factory for a concrete
 * entity type.
 */
namespace Jaltalia.PersistenceFramework
{
    public abstract class AddingNewEntityEventArgs<TEntity> : System.ComponentModel.AddingNewEventArgs
        where TEntity : class, IBusinessEntity
    {
        /// <summary>
        /// Internal, so only this assembly can create derived arguments bound to a list.
        /// </summary>
        internal AddingNewEntityEventArgs(BusinessEntityList<TEntity> entityList)
        {
            this.EntityList = entityList;
        }

        public BusinessEntityList<TEntity> EntityList
        {
            get;
        }

        public abstract TEntity NewEntity
        {
            get; set;
        }

        public abstract EntityKey Key
        {
            get; set;
        }

        public abstract EntityKey Subkey
        {
            get;
        }

        public abstract TConcreteEntity CreateEntity<TConcreteEntity>() where TConcreteEntity : class, TEntity, new();
    }
}
