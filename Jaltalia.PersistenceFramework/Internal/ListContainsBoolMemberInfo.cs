/*
 * Exposes a boolean entity member that is true when a referenced child list holds an element whose
 * given member compares equal to one fixed value. Reading scans the list. Setting true appends a
 * new element that carries that value, and setting false removes every matching element. The
 * constructor registers the member with EntityInfo. MemberChanged listens for notifications from
 * the list reference and re-raises them as a change of this member. All database field metadata is
 * forwarded to the list's value member, but FieldType reports that member's type rather than bool.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ListContainsBoolMemberInfo<TEntity, TData, TListEntity, TListData, TListMember>
        : BusinessEntity<TEntity, TData>.EntityMemberInfo<bool>, IMemberInfo<TEntity>, IDbFieldInfo
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TListEntity : BusinessEntity<TListEntity, TListData>, new()
        where TListData : class, new()
        where TListMember : IComparable
    {
        private readonly ReferenceMemberInfoImplementation<TEntity, TData, TListEntity, TListData> listReference;
        private readonly DataMemberInfo<TListData, string, TListMember> valueMemberInList;
        /// <summary>
        /// An element counts as a match only when its value member's CompareTo against this value
        /// returns 0.
        /// </summary>
        private readonly TListMember listElementValue;

        internal ListContainsBoolMemberInfo(string memberName, ReferenceMemberInfo<TEntity, TData, TListEntity> listReference,
            DataMemberInfo<TListData, string, TListMember> valueMemberInList, TListMember listElementValue)
            : base(memberName)
        {
            // The cast throws InvalidCastException if the reference info passed in is not this
            // implementation type.
            this.listReference = (ReferenceMemberInfoImplementation<TEntity, TData, TListEntity, TListData>)listReference;
            this.valueMemberInList = valueMemberInList;
            this.listElementValue = listElementValue;
            EntityInfo<TEntity, TData>.Add(this);
        }

        /// <summary>
        /// Gives false for a null element or a null member value, so neither can ever match.
        /// </summary>
        private bool IsMatchingElement(TListEntity listEntity)
        {
            if (listEntity is null)
            {
                return false;
            }

            var value = listEntity.GetValue<string, TListMember>(valueMemberInList);
            return !(value is null) && value.CompareTo(listElementValue) == 0;
        }

        internal sealed override bool GetEntityProperty(TEntity entity)
        {
            // A null item list reads as false, not as an error.
            var list = listReference.GetReference(entity).InternalItems;
            return !(list is null) && list.Any(IsMatchingElement);
        }

        /// <summary>
        /// Returns true only when the list was actually changed. For example, setting true while a
        /// match already exists returns false and adds nothing.
        /// </summary>
        internal sealed override bool SetEntityProperty(TEntity entity, bool value)
        {
            var list = listReference.GetReference(entity).InternalItems;
            var listEntity = list.FirstOrDefault(IsMatchingElement);
            if (value)
            {
                if (!(listEntity is null))
                {
                    return false;
                }

                // The new element gets only the value member set; its other members keep whatever
                // AddNew gives them.
                listEntity = list.AddNew();
                listEntity.InternalSetValue(valueMemberInList, listElementValue);
                return true;
            }

            if (listEntity is null)
            {
                return false;
            }

            // RemoveWhere drops every matching element, including duplicates, not just the first
            // match that was found.
            list.RemoveWhere(IsMatchingElement);
            return true;
        }

        /// <summary>
        /// The member is read-only when the child entity type, the value member or the reference is
        /// read-only, or when the reference is not used in list context.
        /// </summary>
        internal sealed override bool GetReadOnly() =>
            DataContextHelper<TListEntity>.Helper.IsReadOnly
            || valueMemberInList.IsReadOnly
            || listReference.IsReadOnly
            || !listReference.UseListContext;

        /// <summary>
        /// Ignores notifications from any member other than the list reference, and ignores all
        /// notifications once the entity's context is disposed.
        /// </summary>
        void IMemberInfo<TEntity>.MemberChanged(
            TEntity entity, Jaltalia.IMemberInfo memberInfo, ListChangedEventArgs eventArgs)
        {
            if (!ReferenceEquals(memberInfo, listReference) || entity.IsContextDisposed)
            {
                return;
            }

            // A missing event or a Reset cannot be narrowed to one item, so it always fires a
            // change.
            if (eventArgs is null || eventArgs.ListChangedType == ListChangedType.Reset)
            {
                entity.FireMemberChanged(this, true);
                return;
            }

            // An event that names a property other than the value member cannot alter the result
            // and is skipped. An event with no descriptor goes on to the per-item check.
            if (!(eventArgs.PropertyDescriptor is null) && !StringComparer.Ordinal.Equals(eventArgs.PropertyDescriptor.Name, valueMemberInList.MemberName))
            {
                return;
            }

            var list = listReference.GetReference(entity).Entities;
            if (list is null)
            {
                return;
            }

            if (WasCurrentItemChanged(list, eventArgs))
            {
                entity.FireMemberChanged(this, true);
            }
        }

        /// <summary>
        /// A deleted element can no longer be inspected and an edited element may have stopped
        /// matching, so a deletion or an edit always counts as a change;
        /// for additions only a matching element at NewIndex matters.
        /// </summary>
        private bool WasCurrentItemChanged(BusinessEntityList<TListEntity> entities, ListChangedEventArgs eventArgs) =>
            eventArgs.ListChangedType switch
            {
                ListChangedType.ItemDeleted or ListChangedType.ItemChanged => true,
                ListChangedType.ItemAdded => IsMatchingElement(entities[eventArgs.NewIndex]),
                _ => false
            };

        IImmutableList<Exception> IMemberInfo<TEntity>.TryValidate(TEntity entity) =>
            Validation.ValidationManager.TryValidate(entity, this, GetEntityProperty, Validation.PropertyValidationActions.CommittingEntity);

        /// <summary>
        /// The member stays read-only in the GUI until the entity has a key.
        /// </summary>
        bool IMemberInfo<TEntity>.IsReadOnlyInGui(TEntity entity) => entity.Key is null;

        /// <summary>
        /// Reported as required whether or not the member is read-only.
        /// </summary>
        public sealed override bool IsRequired => true;

        public string DbFieldName => valueMemberInList.DbFieldName;

        public string Description => valueMemberInList.Description;

        /// <summary>
        /// Reports the list member's type rather than bool, matching the forwarded column metadata.
        /// </summary>
        public Type FieldType => typeof(TListMember);

        public bool ExistsInTable => valueMemberInList.ExistsInTable;

        public bool IsCalculated => valueMemberInList.IsCalculated;

        public bool IsCaseSensitive => valueMemberInList.IsCaseSensitive;

        public bool IsPrimaryKeyField => valueMemberInList.IsPrimaryKeyField;

        public bool IsNullable => valueMemberInList.IsNullable;

        public int Length => valueMemberInList.Length;

        public int Scale => valueMemberInList.Scale;

        public Data.Interfaces.TableIdentifier TableIdentifier => valueMemberInList.TableIdentifier;

        public bool IsLocalized => valueMemberInList.IsLocalized;
    }
}
