/*
 * Undo record for a change of an entity reference. The base constructor uses the reference owner,
 * so the entry belongs to the owner's context and step. Undo sets the reference back to the
 * previous target.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ReferenceChangeLogEntry<TEntity, TData, TRefEntity, TRefData>
        : ChangeLogEntry
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TRefEntity : class, IBusinessEntity<TRefData>
        where TRefData : class, new()
    {
        private readonly TRefEntity lastValue;
        private readonly EntityReference<TEntity, TData, TRefEntity, TRefData> entityRef;

        internal ReferenceChangeLogEntry(EntityReference<TEntity, TData, TRefEntity, TRefData> entityRef, TRefEntity originalValue)
            : base(entityRef.Owner)
        {
            this.lastValue = originalValue;
            this.entityRef = entityRef;
        }

        internal override void InternalUndo(System.Collections.Generic.HashSet<IBusinessEntity> affectedEntities)
        {
            // The owner is reported as affected only when SetReference returns true.
            if (entityRef.SetReference(lastValue, true))
            {
                affectedEntities.Add(entityRef.Owner);
            }
        }

        internal sealed override object LastValue
        {
            get { return lastValue; }
        }
    }
}
