/*
 * Mirrors a member of a localization record: a referenced list holds one record per LCID, and the
 * record for the context's UI culture is the one read. The chosen record is cached in the entity
 * reference and reused while its LCID still matches. Writing creates a record for the current
 * culture when none is found or when the record found belongs to another culture. The new record
 * is seeded from that other record's editable non-key fields. Construction marks the referenced
 * data type as a localization table. It also asks the base class to require that the accessed
 * member is a database field.
 */
using System.ComponentModel;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class LocalizedMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember> :
        MirroredMemberInfoBase<TEntity, TData, TRefEntity, TRefData, TMember>, IDbFieldInfo
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TRefEntity : class, IBusinessEntity<TRefData>
        where TRefData : class, new()
    {
        /// <summary>
        /// Resolved lazily from the reference's LCID field on first use and kept afterwards.
        /// </summary>
        private IFieldInfo? lcidField;

        internal LocalizedMemberInfo(string memberName, ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo, IMemberAccessor<TRefEntity, TMember> accessor)
            : base(memberName, referenceInfo, accessor, true) =>
            PersistenceInfo<TRefData>.IsLocalizationTable = true;

        internal sealed override bool ThrowErrorIfEmptyRef => true;

        /// <summary>
        /// Asserts that the reference has an LCID field, stores it and returns it.
        /// </summary>
        private IFieldInfo GetLcidField() => lcidField = JaltaliaAssert.IsNotNull(ReferenceInfo.LcidField, nameof(lcidField));

        /// <summary>
        /// The field value is unboxed straight to long, so it must be a boxed long; a boxed int or
        /// a null value throws.
        /// </summary>
        private long GetLcidValue(TRefEntity refEntity) => (long)(lcidField ?? GetLcidField()).GetValue(refEntity)!;

        private TRefEntity? GetLocaleEntity(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference)
        {
            var list = entityReference.InternalItems;
            // The record returned may carry an LCID other than the UI culture's, which
            // GetSetReference checks for.
            return list is null ? default : list.TryGetLocalized(GetLcidValue);
        }

        internal sealed override TRefEntity? GetGetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference)
        {
            var cachedLocale = entityReference.Cache;
            // Reuses the cached record only when its LCID matches the UI culture exactly;
            // otherwise the list is searched again.
            if (cachedLocale is not null && GetLcidValue(cachedLocale) == entityReference.Context.UiCulture.LCID)
            {
                return cachedLocale;
            }

            // The lookup result is cached even when it is null.
            return entityReference.Cache = GetLocaleEntity(entityReference);
        }

        internal sealed override TRefEntity GetSetReference(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference)
        {
            var current = GetGetReference(entityReference);
            // Either no record exists, or the one found is for another culture; writing into it
            // would overwrite that culture's text.
            if (current is null || GetLcidValue(current) != entityReference.Context.UiCulture.LCID)
            {
                var old = current;
                // The new record is keyed by the UI culture's LCID, converted to long to match
                // GetLcidValue.
                current = entityReference.InternalItems.AddNew((long)entityReference.Context.UiCulture.LCID);
                if (old is not null)
                {
                    // Copies every data field that is neither a primary key nor read-only, so the
                    // new translation starts from the values of the record it replaces.
                    CopyHelper.Copy(PersistenceInfo<TRefData>.DataMembers.OfType<IFieldInfo>().Where(info => !info.IsPrimaryKeyField && !info.IsReadOnly), old, current);
                }

                // Caching the new record lets later reads return it without searching the list
                // again.
                entityReference.Cache = current;
            }

            return current;
        }

        /// <summary>
        /// The member stays read-only in the GUI until the owning entity has a key.
        /// </summary>
        internal sealed override bool IsReadOnlyInGui(TEntity entity) => entity.Key == null;

        /// <summary>
        /// A deletion always counts as a change. An addition or an edit counts only when the item
        /// at NewIndex is the record currently selected for the UI culture, and that check may
        /// refresh the cache. A null list counts as no change.
        /// </summary>
        internal sealed override bool WasCurrentItemChanged(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference, ListChangedEventArgs eventArgs)
        {
            var list = entityReference.Entities;
            if (list is null)
            {
                return false;
            }

            return eventArgs.ListChangedType switch
            {
                ListChangedType.ItemDeleted => true,
                ListChangedType.ItemAdded or ListChangedType.ItemChanged => ReferenceEquals(list[eventArgs.NewIndex], GetGetReference(entityReference)),
                _ => false
            };
        }

        /// <summary>
        /// Re-implements the interface member so that this class reports itself as localized, where
        /// the base class reports false.
        /// </summary>
        bool IDbFieldInfo.IsLocalized => true;
    }
}
