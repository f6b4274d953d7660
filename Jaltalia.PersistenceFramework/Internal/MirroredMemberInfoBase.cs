/*
 * Base for entity members whose value lives on a referenced entity. Reading resolves the reference
 * through GetReference and then the subclass's GetGetReference, and reads the value through the
 * accessor. Writing uses GetSetReference instead, then flags the owner as having a changed
 * mirrored member and raises a change. MemberChanged turns notifications from the reference into
 * change events for this member. Validation combines the referenced entity's errors with the
 * owner-level checks. Database metadata is forwarded from the accessed member when it is a
 * database field, and falls back to false, zero or null when it is not.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal abstract class MirroredMemberInfoBase<TEntity, TData, TRefEntity, TRefData, TMember> :
        BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember>, IMemberInfo<TEntity>, IMirroredMemberInfo, IDbFieldInfo
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TRefEntity : class, IBusinessEntity<TRefData>
        where TRefData : class, new()
    {
        private readonly ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo;
        private readonly IMemberAccessor<TRefEntity, TMember> accessor;
        /// <summary>
        /// Null when the accessor's member is not a database field; the IDbFieldInfo members then
        /// report their fallback values.
        /// </summary>
        private readonly IDbFieldInfo? accessedField;

        /// <summary>
        /// When true, a required member whose referenced entity is missing gets a ValueIsNull error
        /// during validation.
        /// </summary>
        internal abstract bool ThrowErrorIfEmptyRef { get; }

        /// <summary>
        /// Chooses the referenced entity to read from, or null when there is none.
        /// </summary>
        internal abstract TRefEntity? GetGetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference);

        /// <summary>
        /// Chooses the referenced entity to write into; a subclass may create one here.
        /// </summary>
        internal abstract TRefEntity GetSetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference);

        internal abstract bool IsReadOnlyInGui(TEntity entity);

        /// <summary>
        /// Decides, for a single list event on the reference, whether this member's value may have
        /// changed.
        /// </summary>
        internal abstract bool WasCurrentItemChanged(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference, ListChangedEventArgs eventArgs);

        internal MirroredMemberInfoBase(string memberName, ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo, IMemberAccessor<TRefEntity, TMember> accessor, bool shouldCheckAccessedField)
            : base(memberName)
        {
            _ = Check.Argument(referenceInfo, nameof(referenceInfo));
            _ = Check.Argument(accessor, nameof(accessor));

            accessedField = accessor.MemberInfo as IDbFieldInfo;
            if (shouldCheckAccessedField && accessedField is null)
            {
                // Reached only when the subclass asked for the check and the accessed member is
                // not a database field.
                _ = ExceptionBuilder.InvalidOperation(InternalErrors.ReferenceError, referenceInfo, memberName);
            }

            this.referenceInfo = referenceInfo;
            this.accessor = accessor;
            // Registration happens only after both fields are assigned.
            EntityInfo<TEntity, TData>.Add(this);
        }

        internal sealed override bool GetReadOnly() =>
            DataContextHelper<TRefEntity>.Helper.IsReadOnly
            || accessor.MemberInfo.IsReadOnly
            || referenceInfo.IsReadOnly
            || !referenceInfo.UseListContext; // presented "by reference" and mirroring to the owning entity **doesn't** make sense, so keep them as read only

        internal sealed override TMember? GetEntityProperty(TEntity entity)
        {
            Check.Entity(entity);

            if (entity.IsContextDisposed)
            {
                // Once the context is disposed the referenced data is not touched, and the member
                // reads as default.
                return default;
            }

            try
            {
                var refEntity = GetGetReference(referenceInfo.GetReference(entity));
                // A missing referenced entity reads as default.
                return refEntity is null ? default : accessor.GetEntityProperty(refEntity);
            }
            catch (System.Data.RowNotInTableException)
            {
                // A row missing from its table is expected during a rollback and reads as default.
                // In any other state the exception is rethrown.
                if (entity.Context.State == DataContextState.InRollback)
                {
                    return default;
                }

                throw;
            }
        }

        internal sealed override bool SetEntityProperty(TEntity entity, TMember? value)
        {
            Check.Entity(entity);

            if (entity.IsContextDisposed)
            {
                return false;
            }

            // GetSetReference may return an existing entity or one it has just created.
            var refEntity = GetSetReference(referenceInfo.GetReference(entity));
            if (refEntity is null || refEntity.IsContextDisposed)
            {
                return false;
            }

            // The null-forgiving operator only silences the compiler, so a null value reaches the
            // accessor as is. A false return means nothing changed, so the owner is neither
            // flagged nor notified.
            if (!accessor.SetEntityProperty(refEntity, value!))
            {
                return false;
            }

            entity.IsMirroredMemberChanged = true;
            entity.FireMemberChanged(this, false);
            return true;
        }

        /// <summary>
        /// Adds the accessed member's localization names when that member implements
        /// IMemberInfoInternal; otherwise only the base names are returned.
        /// </summary>
        internal sealed override IEnumerable<(System.Reflection.Assembly, string, string?)> NamesForLocalization => base.NamesForLocalization.Concat((accessor.MemberInfo as IMemberInfoInternal)?.NamesForLocalization ?? Array.Empty<(System.Reflection.Assembly assembly, string name, string? label)>());

        /// <summary>
        /// A read-only mirror is never required, whatever the accessed member says.
        /// </summary>
        public sealed override bool IsRequired => !GetReadOnly() && accessor.IsRequired;

        bool IMemberInfo<TEntity>.IsReadOnlyInGui(TEntity entity) => IsReadOnlyInGui(entity);

        void IMemberInfo<TEntity>.MemberChanged(TEntity entity, Jaltalia.IMemberInfo memberInfo, ListChangedEventArgs eventArgs)
        {
            if (!ReferenceEquals(memberInfo, referenceInfo) || entity.IsContextDisposed)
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

            // An event that names a property other than the mirrored member is skipped. An event
            // with no descriptor goes on to the subclass check.
            if (!(eventArgs.PropertyDescriptor is null) && !StringComparer.Ordinal.Equals(eventArgs.PropertyDescriptor.Name, accessor.MemberInfo.MemberName))
            {
                return;
            }

            if (WasCurrentItemChanged(referenceInfo.GetReference(entity), eventArgs))
            {
                entity.FireMemberChanged(this, true);
            }
        }

        /// <summary>
        /// A read-only member or a read-only entity yields an empty list. Otherwise the referenced
        /// entity's errors are added when it exists. When it is missing, a ValueIsNull error is
        /// added only if the member is required and the subclass asks for it. The owner-level
        /// validation is appended in both cases.
        /// </summary>
        System.Collections.Immutable.IImmutableList<Exception> IMemberInfo<TEntity>.TryValidate(TEntity entity)
        {
            var result = ImmutableList<Exception>.Empty;
            if (IsReadOnly || entity.IsReadOnly)
            {
                return result;
            }

            var refEntity = GetGetReference(referenceInfo.GetReference(entity));
            if (!(refEntity is null))
            {
                result = result.AddRange(accessor.TryValidate(refEntity));
            }
            else if (IsRequired && ThrowErrorIfEmptyRef)
            {
                result = result.Add(ValueIsNull());
            }

            return result.AddRange(PersistenceFramework.Validation.ValidationManager.TryValidate(entity, this, GetEntityProperty, PersistenceFramework.Validation.PropertyValidationActions.CommittingEntity));
        }

        public IReferenceInfo ReferenceInfo => referenceInfo;

        public Jaltalia.IMemberInfo MemberInfo => accessor.MemberInfo;

        string? IDbFieldInfo.DbFieldName => accessedField?.DbFieldName;

        string? IDbFieldInfo.Description => accessedField?.Description;

        bool IDbFieldInfo.ExistsInTable => accessedField?.ExistsInTable ?? false;

        Type? IDbFieldInfo.FieldType => accessedField?.FieldType;

        bool IDbFieldInfo.IsCalculated => accessedField?.IsCalculated ?? false;

        bool IDbFieldInfo.IsCaseSensitive => accessedField?.IsCaseSensitive ?? false;

        /// <summary>
        /// A mirrored value never counts as a primary key, even when the accessed field is one.
        /// </summary>
        bool IDbFieldInfo.IsPrimaryKeyField => false;

        bool IDbFieldInfo.IsNullable => accessedField?.IsNullable ?? false;

        int IDbFieldInfo.Length => accessedField?.Length ?? 0;

        int IDbFieldInfo.Scale => accessedField?.Scale ?? 0;

        /// <summary>
        /// Always reports the referenced data type's table, even when accessedField is null.
        /// </summary>
        Data.Interfaces.TableIdentifier IDbFieldInfo.TableIdentifier => PersistenceInfo<TRefData>.TableInfo.Identifier;

        /// <summary>
        /// LocalizedMemberInfo re-implements this member to report true.
        /// </summary>
        bool IDbFieldInfo.IsLocalized => false;
    }
}
