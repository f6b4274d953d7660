/*
 * Undo record for one field value of an entity. It stores the original value, and undo swaps the
 * stored value with the field's current one.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class MemberChangeLogEntry<TEntity, TData, TField, TMember>
        : ChangeLogEntry
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
    {
        private readonly BusinessEntity<TEntity, TData> entity;
        private TField lastValue;
        private readonly DataMemberInfo<TData, TField, TMember> memberInfo;

        internal MemberChangeLogEntry(BusinessEntity<TEntity, TData> entity, TField originalValue, DataMemberInfo<TData, TField, TMember> memberInfo)
            : base(entity)
        {
            this.entity = entity;
            this.memberInfo = memberInfo;
            // With a negative member Length and ExcludeLobsFromSavePoints set, no value is kept
            // and undo does nothing.
            if (IsValueStored)
            {
                lastValue = originalValue;
            }
        }

        internal override void InternalUndo(System.Collections.Generic.HashSet<IBusinessEntity> affectedEntities)
        {
            if (!IsValueStored)
            {
                return;
            }

            affectedEntities.Add(entity);
            // Swaps values, so undoing twice would bring the newer value back.
            TField tempValue = lastValue;
            lastValue = memberInfo.GetFieldValue(entity.DataHolder);
            memberInfo.SetFieldValue(entity.DataHolder, tempValue);
        }

        private bool IsValueStored => memberInfo.Length >= 0 || !FrameworkConfig.ExcludeLobsFromSavePoints;

        internal sealed override object LastValue
        {
            get { return lastValue; }
        }
    }
}
