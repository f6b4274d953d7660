/*
 * Undo record for entity-level actions of a BusinessEntity, such as creation, deletion, entering a
 * context and edit phases. It keeps the data holder from the time of the action and leaves the
 * undo to the entity's row manager.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EntityChangeLogEntry<TEntity, TData>
        : ChangeLogEntry
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
    {
        /// <summary>
        /// Modified is not in this set, so passing it makes the base constructor throw.
        /// </summary>
        private const ChangeAction AllowedActions = ChangeAction.Wired | ChangeAction.ContextEntered | ChangeAction.Deleted
            | ChangeAction.Created | ChangeAction.BeginEdit | ChangeAction.EndEdit | ChangeAction.CancelEdit | ChangeAction.CheckDeletion;

        /// <summary>
        /// Records entering the context with the current data holder, and whether the entity was
        /// just locked.
        /// </summary>
        internal EntityChangeLogEntry(BusinessEntity<TEntity, TData> entity, bool justLocked)
            : this(entity, entity.DataHolder, ChangeAction.ContextEntered)
        {
            DidLock = justLocked;
        }

        internal EntityChangeLogEntry(BusinessEntity<TEntity, TData> entity, ChangeAction action)
            : this(entity, entity.DataHolder, action)
        {
        }

        /// <summary>
        /// The given data may differ from the entity's current data holder.
        /// </summary>
        internal EntityChangeLogEntry(BusinessEntity<TEntity, TData> entity, TData data, ChangeAction action)
            : base(entity, action, AllowedActions)
        {
            Entity = entity;
            Data = data;
        }

        internal TData Data { get; }

        internal BusinessEntity<TEntity, TData> Entity { get; }

        internal sealed override object LastValue => null;

        internal bool DidLock { get; }

        internal override void InternalUndo(System.Collections.Generic.HashSet<IBusinessEntity> affectedEntities)
        {
            // BeginEdit and CheckDeletion entries undo nothing.
            if (Action == ChangeAction.BeginEdit || Action == ChangeAction.CheckDeletion)
            {
                return;
            }

            // The entity is reported as affected only when the row manager says it rolled
            // something back.
            if (Entity.RowManager.RollbackChanges(this))
            {
                affectedEntities.Add(this.Entity);
            }
        }
    }
}
