/*
 * Connects entity properties to the values stored in their TData data holder. EntityMemberInfo and
 * DataMemberAccessor expose a member through IMemberAccessor by handing reads and writes to the
 * entity. MemberPropertyUpdateLock carries one pending field change from IsDifferent through
 * PrepareChange to Apply. EffectiveMemberInfoBase shows a computed default whenever its real
 * member holds its default value. UserDefinedMemberInfo wraps a plain property getter and raises
 * notifications when a member it depends on changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Validation;
using Jaltalia.Reflection;

namespace Jaltalia.PersistenceFramework.Internal
{
    public abstract class EntityMemberInfo<TEntity, TData, TMember> : MemberInformation<TData>, IMemberAccessor<TEntity, TMember>
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
    {
        public sealed override Type MemberType => typeof(TMember);

        /// <summary>
        /// Yields the entity-specific candidates first. These are the entity's full type name, then
        /// a name built from TData's namespace, the entity name and "Data" (entity Order with data
        /// in namespace N gives "N.OrderData"), then the base candidates.
        /// </summary>
        internal override IEnumerable<(Assembly, string, string)> NamesForLocalization
        {
            get
            {
                yield return (typeof(TEntity).Assembly, typeof(TEntity).FullName, MemberName);
                yield return (typeof(TData).Assembly, typeof(TData).Namespace + "." + typeof(TEntity).Name + "Data", MemberName);
                // ReSharper disable once LoopCanBePartlyConvertedToQuery
                foreach (var info in base.NamesForLocalization)
                    yield return info;
            }
        }

        internal EntityMemberInfo(string memberName) : base(memberName)
        {
        }

        IMemberInfo IMemberAccessor<TEntity, TMember>.MemberInfo => this;
        /// <summary>
        /// A null entity, or one whose context is disposed, reads as default(TMember) without
        /// touching the data holder.
        /// </summary>
        TMember IMemberAccessor<TEntity, TMember>.GetEntityProperty(TEntity entity)
            => entity == null || entity.IsContextDisposed ? default(TMember) : entity.GetValue<TMember>(this);
        bool IMemberAccessor<TEntity, TMember>.SetEntityProperty(TEntity entity, TMember value)
            => entity != null && entity.InternalSetValue(this, value);
        /// <summary>
        /// Validates only when this member also implements IMemberInfo&lt;TEntity&gt; and the
        /// entity is writable; otherwise it reports no errors.
        /// </summary>
        IImmutableList<Exception> IMemberAccessor<TEntity, TMember>.TryValidate(TEntity entity)
            => this is IMemberInfo<TEntity> self && !entity.IsReadOnly ? self.TryValidate(entity) : ImmutableList<Exception>.Empty;
        internal abstract TMember GetEntityProperty(TEntity entity);
        internal abstract bool SetEntityProperty(TEntity entity, TMember value);
        public abstract bool IsRequired { get; }
    }
    /// <summary>
    /// Carries one pending change of a data member. IsDifferent has to run first, because it fills
    /// originalFieldValue, newFieldValue and newMemberValue; PrepareChange checks these and may
    /// replace them, and Apply writes them.
    /// </summary>
    internal sealed class MemberPropertyUpdateLock<TEntity, TData, TField, TMember> : PropertyUpdateLock<TMember> where TEntity : BusinessEntity<TEntity, TData>, new() where TData : class, new()
	{
		private readonly DataMemberInfo<TData, TField, TMember> memberInfo;
		private readonly TEntity entity;
		private bool clearDataholderValue;
		private TField originalFieldValue;
        private TField newFieldValue;
        private TMember newMemberValue;
		internal MemberPropertyUpdateLock(TEntity entity, DataMemberInfo<TData, TField, TMember> memberInfo, bool clearDataholderValue, bool suppressMemberChanged) : base(entity, memberInfo, suppressMemberChanged)
		{
			this.memberInfo = memberInfo;
			this.entity = entity;
			this.clearDataholderValue = clearDataholderValue;
		}
		/// <summary>
		/// Applies the new value to a clone of the data holder, so the entity stays untouched. The
		/// change is rejected if the clone would map to a different business entity type.
		/// </summary>
		private void CheckDiscriminator()
		{
			var data = PersistenceInfo<TData>.Clone(entity.DataHolder);
			memberInfo.SetFieldValue(data, newFieldValue);
			if (PersistenceInfo<TData>.GetBusinessEntityType(data) != entity.GetType())
				throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.CannotChangeDiscriminatorField, TypeDisplayHelper.GetShortTypeName(entity.GetType()), memberInfo.MemberName, memberInfo.Mapper.ToMember(newFieldValue));
		}
		/// <summary>
		/// A tenant field that already holds a non-neutral tenant cannot be changed.
		/// </summary>
		private void CheckTenant()
        {
			if (memberInfo is ITenantFieldInfo<TData> tenantMemberInfo && !tenantMemberInfo.GetTenantInfo(entity.DataHolder).IsNeutral)
				throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.CannotChangeTenant, TypeDisplayHelper.GetShortTypeName(entity.GetType()), memberInfo.MemberName, memberInfo.Mapper.ToMember(newFieldValue));
		}
        private void EnsureNotAnonymized()
        {
            if (memberInfo is IAnonymizedMemberInfo && PersistenceInfo<TData>.IsAnonymized(entity.DataHolder))
                throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.ReadOnlyFieldAnonymized, memberInfo.DisplayName);
        }
        /// <summary>
        /// Writes the prepared field value, then reports the change to the row manager together
        /// with the value it replaced.
        /// </summary>
        internal sealed override void Apply()
        {
            memberInfo.SetFieldValue(entity.DataHolder, newFieldValue);
			entity.RowManager.RowChanged(memberInfo, originalFieldValue);
		}
		/// <summary>
		/// These checks run before any handler sees the change. A primary key is fixed once the row
		/// has a neutral-context entry, and a discriminator change must keep the entity type.
		/// Anonymized members are locked. A read-only member may change only while undoing, or when
		/// it is the discriminator, which GetReadOnly always marks read-only. Tenant rules apply
		/// only when TenantManager is enabled.
		/// </summary>
		internal sealed override ChangeLogEntry PrepareChange()
		{
			if (memberInfo.IsPrimaryKeyField && entity.RowManager[DataContext.Neutral] != null)
				throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.ReadOnlyFieldPrimaryKey, memberInfo.DisplayName);
			if (memberInfo.IsDiscriminatorField)
				CheckDiscriminator();
            EnsureNotAnonymized();
            if (!(entity.IsUndoing || memberInfo.IsDiscriminatorField || !memberInfo.IsReadOnly))
                throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.ReadOnlyFieldMismatchWithTable, memberInfo.DisplayName);
			if (TenantManager.Enabled)
            	CheckTenant();
			// MemberChanging handlers can replace the value or ask for null. The field value is
			// then mapped and rounded again, so Apply writes what the handler chose.
			var eventArgs = new MemberChangingEventArgsImplementation<TMember>(this, newMemberValue, clearDataholderValue);
			entity.FireMemberChanging(eventArgs);
			if (eventArgs.WasChanged)
			{
				newMemberValue = eventArgs.Value;
				clearDataholderValue = eventArgs.IsNull;
                newFieldValue = clearDataholderValue ? memberInfo.Mapper.Null : memberInfo.RoundValue(memberInfo.Mapper.ToField(newMemberValue, true));
            }
			// The log entry keeps the value read in IsDifferent, not the new one.
			return new MemberChangeLogEntry<TEntity, TData, TField, TMember>(entity, originalFieldValue, memberInfo);
		}
		internal sealed override bool IsDifferent(TMember value)
		{
            // respect payload pattern: null reference on setting non-nullable field means "set to default value", while null on setting nullable clears db field
            clearDataholderValue = clearDataholderValue && memberInfo.Mapper.MemberComparer.Compare(value, default(TMember)) == 0;
            originalFieldValue = memberInfo.GetFieldValue(entity.DataHolder);
            newFieldValue = clearDataholderValue ? memberInfo.Mapper.Null : memberInfo.RoundValue(memberInfo.Mapper.ToField(value, true));
            newMemberValue = value;
			// The comparison uses field values after mapping and RoundValue, so a member value
			// that maps to the stored field value counts as unchanged.
			return memberInfo.Mapper.FieldComparer.Compare(originalFieldValue, newFieldValue) != 0;
		}
    }
    /// <summary>
    /// Describes a user-written computed property: its value comes from the compiled getter, and it
    /// raises PropertyChanged when a member named in its DependsOn attributes changes.
    /// </summary>
    internal sealed class UserDefinedMemberInfo<TEntity, TMember> : Jaltalia.ComponentModel.UserDefinedMemberInfo, IMemberInfo<TEntity> where TEntity : class, IBusinessEntity
    {
        private readonly Func<TEntity, TMember> getter;
        private readonly IList<IMemberInfo> dependencies;
        private readonly bool isRequired;

        public UserDefinedMemberInfo(PropertyInfo propertyInfo) : base(propertyInfo)
        {
            Check.TypeIs<TMember>(propertyInfo.PropertyType);
            getter = propertyInfo.GetGetMethod().CreateDelegate<Func<TEntity, TMember>>();
            var helper = DataContextHelper<TEntity>.Helper;
            // Keeps the database fields and references whose MemberName matches a DependsOn name;
            // names that match nothing are dropped without error.
            dependencies = helper.DatabaseFields.Cast<IMemberInfo>().Concat(helper.References).Join(propertyInfo.GetCustomAttributes<Jaltalia.ComponentModel.DependsOnAttribute>(false), member => member.MemberName, attribute => attribute.Name, (member, attribute) => member).ToList();
            // Required only when the property itself carries RequiredAttribute; inherited
            // attributes are not read.
            isRequired = propertyInfo.GetCustomAttributes<System.ComponentModel.DataAnnotations.RequiredAttribute>(false).Any();
        }

        bool IMemberInfo<TEntity>.IsRequired => isRequired;

        void IMemberInfo<TEntity>.MemberChanged(TEntity entity, IMemberInfo memberInfo, System.ComponentModel.ListChangedEventArgs eventArgs)
        {
            // Raises PropertyChanged for this property whenever one of its dependencies changed,
            // whatever the event arguments say.
            if (dependencies.Contains(memberInfo))
                entity.FirePropertyChanged(MemberName);
        }

        IImmutableList<Exception> IMemberInfo<TEntity>.TryValidate(TEntity entity) => ValidationManager.TryValidate(entity, this, getter, PropertyValidationActions.CommittingEntity);

        bool IMemberInfo<TEntity>.IsReadOnlyInGui(TEntity entity) => false;
    }
    /// <summary>
    /// Exposes a DataMemberInfo through IMemberAccessor; the member counts as required exactly when
    /// its column is not nullable.
    /// </summary>
    internal sealed class DataMemberAccessor<TEntity, TData, TField, TMember> : IMemberAccessor<TEntity, TMember>
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
    {
        private readonly DataMemberInfo<TData, TField, TMember> memberInfo;

        internal DataMemberAccessor(DataMemberInfo<TData, TField, TMember> memberInfo)
        {
            Check.Argument(memberInfo, nameof(memberInfo));
            this.memberInfo = memberInfo;
        }

        IMemberInfo IMemberAccessor<TEntity, TMember>.MemberInfo => memberInfo;
        bool IMemberAccessor<TEntity, TMember>.IsRequired => !memberInfo.IsNullable;
        TMember IMemberAccessor<TEntity, TMember>.GetEntityProperty(TEntity entity)
            => entity == null || entity.IsContextDisposed ? default(TMember) : entity.GetValue<TField, TMember>(memberInfo);
        bool IMemberAccessor<TEntity, TMember>.SetEntityProperty(TEntity entity, TMember value)
            => entity != null && entity.InternalSetValue<TField, TMember>(memberInfo, value);
        /// <summary>
        /// Read-only entities skip validation; otherwise the current value is validated as for a
        /// commit.
        /// </summary>
        IImmutableList<Exception> IMemberAccessor<TEntity, TMember>.TryValidate(TEntity entity)
            => entity.GetIsReadOnly(false, false) ? ImmutableList<Exception>.Empty : memberInfo.TryValidate(entity.GetValue<TField, TMember>(memberInfo), entity, PropertyValidationActions.CommittingEntity);
    }

	/// <summary>
	/// Variant for reference types, where real, default and effective values share one type, so
	/// every conversion returns its input.
	/// </summary>
	internal sealed class EffectiveClassMemberInfo<TEntity, TData, TMember> : EffectiveMemberInfoBase<TEntity, TData, TMember, TMember, TMember>
			where TEntity : BusinessEntity<TEntity, TData>, new() where TData : class, new() where TMember : class
	{
        internal EffectiveClassMemberInfo(string memberName, Func<TEntity, TMember> getDefaultValue, IMemberAccessor<TEntity, TMember> accessor) : base(memberName, getDefaultValue, accessor)
        {
        }
        internal override TMember DefaultToEffective(TMember value) => value;
        internal override TMember EffectiveToReal(TMember value) => value;
        internal override TMember RealToEffective(TMember value) => value;
    }
    public static class EffectiveMemberInfo
    {
        /// <summary>
        /// Resets every effective member of the entity, so each real field holds its default value
        /// and the member shows its computed default again.
        /// </summary>
        public static void Clear<TEntity>(TEntity entity) where TEntity : class, IBusinessEntity
        {
            foreach (var info in DataContextHelper<TEntity>.Helper.EntityProperties.OfType<IEffectiveMemberInfo<TEntity>>())
                info.Clear(entity);
        }
    }

    /// <summary>
    /// Shows a real member's value, or a computed default when the real value equals
    /// default(TRealMember). For a currency member whose default is "EUR", a null real value reads
    /// as "EUR". With a real value of "USD", setting "EUR" clears the real value, so later reads
    /// follow the default even if it changes.
    /// </summary>
    internal abstract class EffectiveMemberInfoBase<TEntity, TData, TRealMember, TDefaultMember, TEffectiveMember> : BusinessEntity<TEntity, TData>.EntityMemberInfo<TEffectiveMember>, IMemberInfo<TEntity>, IEffectiveMemberInfo<TEntity>, IDbFieldInfo where TEntity : BusinessEntity<TEntity, TData>, new() where TData : class, new()
    {
        private readonly Func<TEntity, TDefaultMember> getDefaultValue;
        private readonly IMemberAccessor<TEntity, TRealMember> realAccessor;
        private readonly IDbFieldInfo realField;
        internal EffectiveMemberInfoBase(string memberName, Func<TEntity, TDefaultMember> getDefaultValue, IMemberAccessor<TEntity, TRealMember> realAccessor) : base(memberName)
        {
            this.getDefaultValue = getDefaultValue;
            this.realAccessor = realAccessor;
            // The real member must be a database field; its IDbFieldInfo supplies the column facts
            // this member reports.
            realField = JaltaliaAssert.IsNotNull(realAccessor.MemberInfo as IDbFieldInfo, nameof(realField));
            EntityInfo<TEntity, TData>.Add(this);
        }
        #region IMemberAccessor
        internal sealed override TEffectiveMember GetEntityProperty(TEntity entity)
        {
            var realValue = realAccessor.GetEntityProperty(entity);
            return AreEqual(realValue, default(TRealMember)) ? GetDefaultValueCore(entity) : RealToEffective(realValue);
        }
        private static bool AreEqual(TRealMember x, TRealMember y) => EqualityComparer<TRealMember>.Default.Equals(x, y);
        private static bool AreEqual(TEffectiveMember x, TEffectiveMember y) => EqualityComparer<TEffectiveMember>.Default.Equals(x, y);
        /// <summary>
        /// Returns false when the effective value is already equal. A value equal to the default
        /// clears the real member instead of being stored; any other value is converted and written
        /// through the real accessor.
        /// </summary>
        internal sealed override bool SetEntityProperty(TEntity entity, TEffectiveMember value)
        {
            if (AreEqual(GetEntityProperty(entity), value))
                return false;
            if (AreEqual(value, GetDefaultValueCore(entity)))
            {
                Clear(entity);
                return true;
            }
            return realAccessor.SetEntityProperty(entity, EffectiveToReal(value));
        }
        private TEffectiveMember GetDefaultValueCore(TEntity entity) => DefaultToEffective(getDefaultValue(entity));
        internal abstract TRealMember EffectiveToReal(TEffectiveMember value);
        internal abstract TEffectiveMember DefaultToEffective(TDefaultMember value);
        internal abstract TEffectiveMember RealToEffective(TRealMember value);
        public sealed override bool IsRequired => realAccessor.IsRequired;
        internal sealed override bool GetReadOnly() => realAccessor.MemberInfo.IsReadOnly;
        internal sealed override IEnumerable<(Assembly, string, string)> NamesForLocalization => base.NamesForLocalization.Concat((realAccessor.MemberInfo as IMemberInfoInternal)?.NamesForLocalization ?? Array.Empty<(Assembly, string, string)>());
        #endregion
        #region IMemberInfo<TEntity> implementation
        /// <summary>
        /// Reacts only to changes of the real member on a live entity. Null or Reset arguments
        /// always re-raise. Otherwise a PropertyDescriptor naming a different property is ignored,
        /// and a missing descriptor re-raises.
        /// </summary>
        void IMemberInfo<TEntity>.MemberChanged(TEntity entity, IMemberInfo memberInfo, System.ComponentModel.ListChangedEventArgs eventArgs)
        {
            if (!ReferenceEquals(memberInfo, realAccessor.MemberInfo) || entity.IsContextDisposed)
                return;
            if (eventArgs == null || eventArgs.ListChangedType == System.ComponentModel.ListChangedType.Reset)
            {
                entity.FireMemberChanged(this, false);
                return;
            }
            if (eventArgs.PropertyDescriptor != null && !StringComparer.Ordinal.Equals(eventArgs.PropertyDescriptor.Name, realAccessor.MemberInfo.MemberName))
                return;
            entity.FireMemberChanged(this, false);
        }
        IImmutableList<Exception> IMemberInfo<TEntity>.TryValidate(TEntity entity) => ValidationManager.TryValidate(entity, this, GetEntityProperty, PropertyValidationActions.CommittingEntity);
        bool IMemberInfo<TEntity>.IsReadOnlyInGui(TEntity entity) => false;
        #endregion

        #region IMemberInfoForGui implementation
        public bool HasDefaultValue(TEntity entity) => AreEqual(GetEntityProperty(entity), GetDefaultValueCore(entity));
        public object GetDefaultValue(TEntity entity) => GetDefaultValueCore(entity);
        /// <summary>
        /// Writing default(TRealMember) makes GetEntityProperty return the computed default. The
        /// notification is queued with Task.Run, so it may arrive after Clear has returned.
        /// </summary>
        public void Clear(TEntity entity)
        {
            realAccessor.SetEntityProperty(entity, default(TRealMember));
            // use thread-pool thread to raise events, to avoid a re-entrancy problem when FireMemberChanged is called on a GUI thread
            System.Threading.Tasks.Task.Run(() => entity.FirePropertyChanged(MemberName));
        }
        #endregion
        #region IDbFieldInfo
        /// <summary>
        /// Column facts are forwarded to the real field, except that Description returns the column
        /// name and IsPrimaryKeyField always reports false.
        /// </summary>
        string IDbFieldInfo.DbFieldName => realField.DbFieldName;
        string IDbFieldInfo.Description => realField.DbFieldName;
        Type IDbFieldInfo.FieldType => realField.FieldType;
        bool IDbFieldInfo.ExistsInTable => realField.ExistsInTable;
        bool IDbFieldInfo.IsCalculated => realField.IsCalculated;
        bool IDbFieldInfo.IsCaseSensitive => realField.IsCaseSensitive;
        bool IDbFieldInfo.IsPrimaryKeyField => false;
        bool IDbFieldInfo.IsNullable => realField.IsNullable;
        int IDbFieldInfo.Length => realField.Length;
        int IDbFieldInfo.Scale => realField.Scale;
        TableIdentifier IDbFieldInfo.TableIdentifier => realField.TableIdentifier;
        bool IDbFieldInfo.IsLocalized => realField.IsLocalized;
        #endregion
    }
}
