/*
 * Describes one mapped member. Getter and setter delegates reach a TField value stored in a TData
 * holder, and an IDataMapper converts between that field value and the TMember value the entity
 * exposes. Reads run the getter and then Mapper.ToMember; writes run Mapper.ToField, then
 * RoundValue, then the setter. Column metadata must fit the field type and may supply a default,
 * which the subclass TryParse parses. Validation checks the field first (null against IsNullable,
 * mapper validity, then ValidateCore) and then member rules through ValidationManager, while the
 * explicit IFieldInfo members give untyped access that finds an entity's holder per data context.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Jaltalia.Annotations;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Validation;
using Jaltalia.Xml;
using BindingFlags = System.Reflection.BindingFlags;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Internal
{
    [DebuggerDisplay("Name = {MemberName}")]
    public abstract class DataMemberInfo<TData, TField, TMember> : DataMemberInfoBase<TData>, IFieldInfo
        where TData : class, new()
    {
        private readonly Func<TData, TField> getter;
        private readonly Action<TData, TField> setter;
        private TField defaultValue;
        private string description;

        internal DataMemberInfo(string memberName, string dbFieldName, Func<TData, TField> getter, Action<TData, TField> setter, IDataMapper<TField, TMember> mapper)
            : base(memberName, dbFieldName, mapper.IsMemberNullable)
        {
            Check.Argument(getter, nameof(getter));
            Check.Argument(setter, nameof(setter));
            Check.Argument(mapper, nameof(mapper));

            this.getter = getter;
            this.setter = setter;
            this.Mapper = mapper;
        }

        /// <summary>
        /// Computed once and cached. It uses the DescriptionAttribute on the TData property named
        /// MemberName, ignoring inherited attributes, else DisplayName, else MemberName.
        /// </summary>
        public string Description
        {
            get
            {
                if (this.description != null)
                {
                    return this.description;
                }

                string description = null;

                var propInfo = typeof(TData).GetProperty(this.MemberName);
                if (propInfo != null)
                {
                    var attr = propInfo.GetCustomAttributes<System.ComponentModel.DescriptionAttribute>(false).FirstOrDefault();
                    if (attr != null)
                    {
                        description = attr.Description;
                    }
                }

                if (description == null)
                {
                    description = this.DisplayName ?? this.MemberName;
                }

                // Concurrent first calls may each compute a string; only the first one stored is
                // kept, and every caller returns that one.
                Interlocked.CompareExchange(ref this.description, description, null);
                return this.description;
            }
        }

        /// <summary>
        /// Loads metadata first because the field is filled in MetadataArrived; until a valid
        /// column default arrives it stays default(TField).
        /// </summary>
        public virtual TField DefaultValue
        {
            get
            {
                this.EnsureMetadataLoaded();
                return this.defaultValue;
            }
        }

        /// <summary>
        /// Settable internally, so the conversion mapper can be replaced after construction.
        /// </summary>
        public IDataMapper<TField, TMember> Mapper { get; internal set; }

        public Type FieldType
        {
            get
            {
                return typeof(TField);
            }
        }

        public sealed override Type MemberType
        {
            get
            {
                return typeof(TMember);
            }
        }

        internal override EntityKey AddKey(EntityKey key, TData data)
        {
            return this.Mapper.AddKey(key, this.getter(data));
        }

        internal Exception CannotBeKey()
        {
            return ExceptionBuilder.InvalidOperation(InternalErrors.FieldCannotBeKey, this.TableIdentifier.Identifier, this.DbFieldName, TypeDisplayHelper.GetShortTypeName(typeof(TMember)));
        }

        private void CheckColumnType(Type colType)
        {
            // Nullable wrappers are stripped from both sides, and a Blob field is compared as
            // byte[]. IsAssignableFrom knows no numeric widening: an int field against a long
            // column throws, while an object column accepts any field type.
            var left = Nullable.GetUnderlyingType(colType) ?? colType;
            var right = Nullable.GetUnderlyingType(typeof(TField)) ?? typeof(TField);
            if (typeof(TField) == typeof(Blob))
            {
                right = typeof(byte[]);
            }

            if (!left.IsAssignableFrom(right))
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.WrongFieldType, TypeDisplayHelper.GetShortTypeName(left), this.TableIdentifier.Identifier, this.DbFieldName, TypeDisplayHelper.GetShortTypeName(right));
            }

            // Key fields have extra rules: they may not be nullable, the column may not be an
            // array, and the field type may not be one that bool, double or decimal can be
            // assigned to, which includes those types themselves.
            if (!this.IsPrimaryKeyField)
            {
                return;
            }

            if (this.IsNullable)
            {
                throw this.CannotBeKey();
            }

            if (left.IsArray)
            {
                throw this.CannotBeKey();
            }

            if (right.IsAssignableFrom(typeof(bool)) || right.IsAssignableFrom(typeof(double)) || right.IsAssignableFrom(typeof(decimal)))
            {
                throw this.CannotBeKey();
            }
        }

        /// <summary>
        /// Orders member values with the mapper's member comparer, which may differ from
        /// FieldComparer, as in the ignore-case StringMapper.
        /// </summary>
        internal int Compare(TMember first, TMember second)
        {
            return this.Mapper.MemberComparer.Compare(first, second);
        }

        /// <summary>
        /// Copies the stored field value directly, without conversion, rounding or validation.
        /// </summary>
        internal sealed override void CopyValue(TData source, TData destination)
        {
            this.setter(destination, this.getter(source));
        }

        /// <summary>
        /// Returns the value unchanged here; subclasses may normalize. It is applied in Matches, in
        /// SetMemberValue and to the column default.
        /// </summary>
        internal virtual TField RoundValue(TField value)
        {
            return value;
        }

        internal override object GetDbValue(TData data)
        {
            return this.getter(data);
        }

        internal TField GetFieldValue(TData data)
        {
            return this.getter(data);
        }

        internal virtual TMember GetMemberValue(TData data)
        {
            return this.Mapper.ToMember(this.getter(data));
        }

        internal sealed override bool EqualsValue(TData first, TData second, bool ignoreCase)
        {
            return this.Mapper.EqualsField(this.getter(first), this.getter(second), ignoreCase);
        }

        internal override bool IsDefault(TData data)
        {
            // Uses DefaultValue, so it loads metadata, and compares field values with
            // FieldComparer.
            return this.Mapper.FieldComparer.Compare(this.DefaultValue, this.getter(data)) == 0;
        }

        /// <summary>
        /// Each candidate is converted and rounded the same way a stored write is before it is
        /// compared. It returns on the first hit, and false when no values are given.
        /// </summary>
        internal bool Matches(TData data, params TMember[] values)
        {
            var dataValue = this.getter(data);

            var comparer = this.Mapper.FieldComparer;

            foreach (var value in values)
            {
                if (comparer.Compare(this.RoundValue(this.Mapper.ToField(value, false)), dataValue) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        internal override void MetadataArrived(MetaColumn column, bool ignoreLogging)
        {
            Check.Argument(column, nameof(column));

            // The base runs first; a column type mismatch then throws before the default is
            // considered.
            base.MetadataArrived(column, ignoreLogging);

            this.CheckColumnType(column.DataType);

            TField field;
            // The column default is taken only when it parses and passes field validation;
            // otherwise the earlier default stays.
            if (this.TryParse(column.DefaultValue, out field) && this.ValidateField(field) == null)
            {
                this.defaultValue = this.RoundValue(field);
            }
        }

        [MayOmitBaseMethodCallAttribute]
        internal override void ReadStringContent(TData data, string xmlValue)
        {
            // Empty text leaves the field unchanged.
            if (xmlValue.IsNullOrEmpty())
            {
                return;
            }

            TField parsedValue;
            if (this.TryParse(xmlValue, out parsedValue) && this.Mapper.IsValidField(parsedValue))
            {
                this.setter(data, parsedValue);
                return;
            }

            // Both a parse failure and an invalid field report the original text.
            throw ExceptionBuilder.WrongXmlFormat<TMember>(xmlValue, this.DisplayName);
        }

        internal sealed override void SetDefault(TData data)
        {
            // DefaultValue was already rounded when it was taken, so it is written as is.
            this.SetFieldValue(data, this.DefaultValue);
        }

        internal sealed override bool SetEntityProperty<TEntity>(TEntity entity, object value, bool suppressMemberChanged)
        {
            // Null is passed on as default(TMember) plus a flag, so the update lock can tell null
            // apart from a value type's default; values of another type go through FromObject.
            var setNull = value == null;
            var member = setNull ? default(TMember) : value is TMember typedValue ? typedValue : this.FromObject(value);
            return this.SetEntityProperty(entity, member, setNull, suppressMemberChanged);
        }

        internal virtual bool SetEntityProperty<TEntity>(TEntity entity, TMember member, bool setNull, bool suppressMemberChanged)
            where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            // The lock is disposed after the set, whether or not SetValue throws.
            using (var updateLock = new MemberPropertyUpdateLock<TEntity, TData, TField, TMember>(entity, this, setNull, suppressMemberChanged))
            {
                return updateLock.SetValue(member);
            }
        }

        internal abstract TMember FromObject(object value);

        internal sealed override void SetDbValue(TData data, object fieldValue)
        {
            // Null becomes the mapper's Null field value; anything else must already be a TField,
            // or the cast throws InvalidCastException.
            if (fieldValue == null)
            {
                this.SetFieldValue(data, this.Mapper.Null);
            }
            else
            {
                this.SetFieldValue(data, (TField)fieldValue);
            }
        }

        internal void SetFieldValue(TData data, TField value)
        {
            this.setter(data, value);
        }

        internal override void SetKey(TData data, object key)
        {
            if (key == null)
            {
                this.SetFieldValue(data, this.Mapper.Null);
                return;
            }

            var memberValue = key is TMember typedKey ? typedKey : this.FromObject(key);
            // The member is checked with IsValidMember before it is converted, rounded and stored.
            if (!this.Mapper.IsValidMember(memberValue))
            {
                throw ExceptionBuilder.InvalidEnumValue(this.DisplayName, memberValue);
            }

            this.SetMemberValue(data, memberValue);
        }

        internal void SetMemberValue(TData data, TMember value, bool roundValue = true)
        {
            // With roundValue false, RoundValue is skipped and the value is stored as ToField
            // returns it.
            this.setter(data, roundValue ? this.RoundValue(this.Mapper.ToField(value, false)) : this.Mapper.ToField(value, false));
        }

        internal sealed override IImmutableList<Exception> TryValidate<TEntity>(TData data, TEntity entity, PropertyValidationActions action)
        {
            var field = this.getter(data);
            // Field errors end validation early: when the stored value fails, member rules and
            // ValidationManager checks do not run.
            var ret = ValidationManager.AddException(ImmutableList<Exception>.Empty, this.ValidateField(field));
            if (ret.Any())
            {
                return ret;
            }

            // ValidateMember converts back to a field, so the field check runs a second time.
            return this.TryValidate(this.Mapper.ToMember(field), entity, action);
        }

        internal IImmutableList<Exception> TryValidate<TEntity>(TMember value, TEntity entity, PropertyValidationActions action)
            where TEntity : BusinessEntityBase, new()
        {
            // Member checks are combined in one list with whatever ValidationManager.TryValidate
            // reports for this entity, member and action.
            return ValidationManager
                .AddException(ImmutableList<Exception>.Empty, this.ValidateMember(value))
                .AddRange(ValidationManager.TryValidate(entity, this, value, action));
        }

        internal Exception ValidateMember(TMember value)
        {
            // IsValidMember runs before conversion, so an invalid member never reaches ToField.
            if (!this.Mapper.IsValidMember(value))
            {
                return ExceptionBuilder.InvalidEnumValue(this.DisplayName, value);
            }
            return this.ValidateField(this.Mapper.ToField(value, false));
        }

        private Exception ValidateField(TField value)
        {
            // The null test compares against Mapper.Null with FieldComparer; for ValueMapper and
            // the time mappers a null field compares equal, so IsNullable alone decides.
            if (this.Mapper.FieldComparer.Compare(value, this.Mapper.Null) == 0)
            {
                return this.IsNullable ? null : this.ValueIsNull();
            }

            // A non-null value must pass IsValidField before the subclass check ValidateCore runs.
            return !this.Mapper.IsValidField(value) ? ExceptionBuilder.InvalidEnumValue(this.DisplayName, value) : this.ValidateCore(value);
        }

        internal sealed override Exception Validate(TData data)
        {
            return this.ValidateField(this.getter(data));
        }

        internal abstract bool TryParse(string expression, [MaybeNullWhen(false)] out TField value);

        internal abstract Exception ValidateCore(TField value);

        private TData GetDataHolder(IBusinessEntity entity, DataContextBase context = null)
        {
            Check.Entity(entity);
            if (entity is IBusinessEntity<TData> typedEntity)
            {
                // Prefers the holder the row manager keeps for the given context, or for the
                // entity's own context when none is given, and falls back to DataHolder when that
                // lookup yields null.
                return typedEntity.RowManager[context ?? ((IDataContextAware)entity).Context] ?? typedEntity.DataHolder;
            }

            // Entities whose holder type is not TData are rejected.
            throw new ArgumentException(InternalErrors.EntityFieldMismatch.FormatWith(this.DisplayName, entity.DisplayName));
        }

        object IFieldInfo.DefaultValue
        {
            get
            {
                return this.DefaultValue;
            }
        }

        object IFieldInfo.GetDbValue(IBusinessEntity entity)
        {
            // Goes through GetFieldValue, not the virtual GetDbValue(TData), so a Blob member
            // returns the Blob itself here rather than its bytes.
            return this.GetFieldValue(this.GetDataHolder(entity));
        }

        object IFieldInfo.GetOldValue(IBusinessEntity entity)
        {
            // Reads the member value from the holder kept for DataContext.Neutral.
            return this.GetMemberValue(this.GetDataHolder(entity, DataContext.Neutral));
        }

        object IFieldInfo.GetValue(IBusinessEntity entity)
        {
            return this.GetMemberValue(this.GetDataHolder(entity));
        }

        object IFieldInfo.Parse(string sqlResult)
        {
            // A parse failure or an invalid field yields default(TMember) boxed, for example 0 for
            // an int member rather than null.
            if (!this.TryParse(sqlResult, out var fieldValue) || !this.Mapper.IsValidField(fieldValue))
            {
                return default(TMember);
            }

            return this.Mapper.ToMember(fieldValue);
        }

        void IFieldInfo.SetValue(IBusinessEntity entity, object value)
        {
            ((IFieldInfo)this).SetValue(entity, value, false);
        }

        bool IFieldInfo.SetValue(IBusinessEntity entity, object value, bool suppressMemberChanged)
        {
            Check.Entity(entity);

            var setNullMember = value == null;
            var memberValue = setNullMember ? default(TMember) : value is TMember typedValue ? typedValue : this.FromObject(value);

            Type type;
            try
            {
                // The entity's concrete type is known only at run time, so the lock type is built
                // by reflection. When that type breaks the lock's generic constraints,
                // MakeGenericType throws ArgumentException, which is rethrown as an entity and
                // field mismatch.
                type = typeof(MemberPropertyUpdateLock<,,,>).MakeGenericType(entity.GetType(), typeof(TData), typeof(TField), typeof(TMember));
            }
            catch (ArgumentException ex)
            {
                throw ex.WrapWithMessage(InternalErrors.EntityFieldMismatch, this.DisplayName, entity.DisplayName);
            }

            // The binding flags also allow a non-public constructor; the instance is used as
            // PropertyUpdateLock<TMember> and disposed after the set.
            using (var updateLock = (PropertyUpdateLock<TMember>)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { entity, this, setNullMember, suppressMemberChanged }, System.Globalization.CultureInfo.InvariantCulture))
            {
                return updateLock.SetValue(memberValue);
            }
        }

        object IFieldInfo.ToField(object member)
        {
            // Passes throwExceptionOnError true, unlike the internal conversions, which pass
            // false.
            return this.Mapper.ToField((TMember)member, true);
        }

        object IFieldInfo.ToMember(object field)
        {
            // A field of another type throws InvalidCastException.
            return this.Mapper.ToMember((TField)field);
        }
    }
}
