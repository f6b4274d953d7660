/*
 * Mirrors a member of a single referenced entity: reading and writing both go through the
 * reference's Reference. An empty reference is not a validation error. The accessed member is not
 * required to be a database field.
 */
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class MirroredMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember> :
        MirroredMemberInfoBase<TEntity, TData, TRefEntity, TRefData, TMember>
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TRefEntity : class, IBusinessEntity<TRefData>
        where TRefData : class, new()
    {
        internal MirroredMemberInfo(string memberName, ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo, IMemberAccessor<TRefEntity, TMember> accessor)
            : base(memberName, referenceInfo, accessor, false)
        {
        }

        internal sealed override bool ThrowErrorIfEmptyRef => false;

        internal sealed override TRefEntity? GetGetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference) => entityReference.Reference;

        internal sealed override TRefEntity GetSetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference) => entityReference.Reference;

        /// <summary>
        /// A null entity or one with a disposed context is read-only. An unloaded reference leaves
        /// the member editable without loading it. Once the reference is loaded, the member is
        /// read-only when the referenced entity is null or disposed, or when that entity is itself
        /// read-only.
        /// </summary>
        internal sealed override bool IsReadOnlyInGui(TEntity entity)
        {
            if (entity is null || entity.IsContextDisposed)
            {
                return true;
            }

            if (!((IReferenceMemberInfo)ReferenceInfo).IsReferenceLoaded(entity))
            {
                return false;
            }

            var referenced = ReferenceInfo.GetValue(entity);
            return referenced is null || referenced.IsContextDisposed || ((Jaltalia.Internal.IGuiEditable)referenced).IsReadOnly;
        }

        /// <summary>
        /// The pattern binds to ListChangedType only, so any add, delete or edit counts as a
        /// change, but only while the reference is loaded. Reset and missing events are handled
        /// before this is called.
        /// </summary>
        internal sealed override bool WasCurrentItemChanged(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference, ListChangedEventArgs eventArgs) =>
            entityReference.IsLoaded && eventArgs.ListChangedType is ListChangedType.ItemAdded or ListChangedType.ItemDeleted or ListChangedType.ItemChanged;
    }
}
