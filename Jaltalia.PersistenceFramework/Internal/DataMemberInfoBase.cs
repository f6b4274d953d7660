/*
 * Describes one data member that maps to a database column and supplies that column's facts. The
 * constructor registers the member with PersistenceInfo<TData>. Each metadata-backed property
 * calls EnsureMetadataLoaded, which keeps asking PersistenceInfo<TData> for the table metadata
 * until one request succeeds. MetadataArrived then fills in this member's length, scale,
 * nullability, key index and numeric range. The validation and rounding helpers read those values,
 * while work on a TData instance's value is left to the abstract members.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Validation;

namespace Jaltalia.PersistenceFramework.Internal
{
    public abstract class DataMemberInfoBase<TData> : MemberInformation<TData> where TData : class, new()
    {
        /// <summary>
        /// Static, so one flag is shared by every member of the same TData: once a request has
        /// returned true, no member asks again, even a member whose own column never arrived.
        /// </summary>
        private static bool metaDataRequested;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string dbFieldName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int length;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int scale;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LogChangesKind logChanges;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isCalculated;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isCaseSensitive = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isNullable;
        /// <summary>
        /// minValue and maxValue stay 0 unless MetadataArrived derives a range for a decimal or
        /// long column; InternalValidate treats both being 0 as no range.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal minValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal maxValue;
        private bool isDiscriminatorField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int primaryKeyFieldIndex = -1;
        private bool inIndex;
        private bool metaDataFetched;
        internal abstract EntityKey AddKey(EntityKey key, TData data);
        internal abstract void CopyValue(TData source, TData destination);
        internal abstract bool EqualsValue(TData first, TData second, bool ignoreCase);
        internal abstract object GetDbValue(TData data);
        internal abstract bool IsDefault(TData data);
        internal abstract void ReadStringContent(TData data, string xmlValue);
        internal abstract void SetDbValue(TData data, object fieldValue);
        internal abstract void SetDefault(TData data);
        internal abstract bool SetEntityProperty<TEntity>(TEntity entity, object value, bool suppressMemberChanged) where TEntity : BusinessEntity<TEntity, TData>, new();
        internal abstract void SetKey(TData data, object key);
        internal abstract IImmutableList<Exception> TryValidate<TEntity>(TData data, TEntity entity, PropertyValidationActions action) where TEntity : BusinessEntity<TEntity, TData>, new();
        internal abstract Exception Validate(TData data);
        /// <summary>
        /// The isNullable argument only holds until MetadataArrived overwrites it with the column's
        /// nullability.
        /// </summary>
        internal DataMemberInfoBase(string memberName, string dbFieldName, bool isNullable) : base(memberName)
        {
            this.dbFieldName = Check.Argument(dbFieldName, nameof(dbFieldName));
            this.isNullable = isNullable;
			PersistenceInfo<TData>.Add(this);
		}
        public string DbFieldName => dbFieldName;
        /// <summary>
        /// True only after MetadataArrived has run for this member, so a member whose column is
        /// absent from the table metadata reports false.
        /// </summary>
        public bool ExistsInTable
        {
            get
            {
                EnsureMetadataLoaded();
                return metaDataFetched;
            }
        }

		public bool IsCalculated
        {
            get
            {
                EnsureMetadataLoaded();
                return isCalculated;
            }
        }

		public bool IsCaseSensitive
        {
            get
            {
                EnsureMetadataLoaded();
                return isCaseSensitive;
            }
        }

		public bool IsDiscriminatorField
        {
            get
            {
                EnsureMetadataLoaded();
                return isDiscriminatorField;
            }
        }

		public bool IsPrimaryKeyField
        {
            get
            {
                EnsureMetadataLoaded();
                return primaryKeyFieldIndex >= 0;
            }
        }

		public bool IsLob => Length < 0;

        public bool IsNullable
        {
            get
            {
                EnsureMetadataLoaded();
                return isNullable;
            }
        }

        public int Length
        {
            get
            {
                EnsureMetadataLoaded();
                return length;
            }
        }

        public int Scale
        {
            get
            {
                EnsureMetadataLoaded();
                return scale;
            }
        }

        public bool IsLocalized => false;
        /// <summary>
        /// The setter can only switch the flag on: assigning false leaves an earlier true in place.
        /// Primary key members always count as indexed.
        /// </summary>
        internal bool IsUsedByIndex
        {
            get => IsPrimaryKeyField || inIndex;
            set => inIndex |= value;
        }

        internal LogChangesKind LogChanges
        {
            get
            {
                EnsureMetadataLoaded();
                return logChanges;
            }
        }
        internal int PrimaryKeyFieldIndex
        {
            get
            {
                EnsureMetadataLoaded();
                return primaryKeyFieldIndex;
            }
        }
		public TableIdentifier TableIdentifier => PersistenceInfo<TData>.TableInfo.Identifier;
        /// <summary>
        /// Large-object columns and texts longer than 255 characters are kept out of WHERE clauses;
        /// derived classes may widen this rule.
        /// </summary>
        internal virtual bool ExcludeFromWhere => IsLob || Length > 255;
        internal decimal MinValue => EnsureMetadataLoaded().minValue;

		internal decimal MaxValue => EnsureMetadataLoaded().maxValue;
		/// <summary>
		/// Returns this so callers can chain, as MinValue and MaxValue do. It makes no request when
		/// this member already has metadata or an earlier request succeeded.
		/// </summary>
		internal DataMemberInfoBase<TData> EnsureMetadataLoaded()
        {
            if (!metaDataFetched && !metaDataRequested)
            {
                metaDataRequested = PersistenceInfo<TData>.EnsureMetadataLoaded();
            }
            return this;
        }
        /// <summary>
        /// Without metadata the member counts as absent from the table and is read-only;
        /// discriminator and calculated columns are read-only too.
        /// </summary>
        internal override bool GetReadOnly()
        {
            EnsureMetadataLoaded();
            return !metaDataFetched || isDiscriminatorField || isCalculated;
        }
        internal bool HasValueChanged(TData first, TData second) => !EqualsValue(first, second, false);
		/// <summary>
		/// Case sensitivity falls back to the table-level setting when the column gives none, and
		/// ignoreLogging forces LogChangesKind.Never. The member is a discriminator when any entity
		/// info names it as its discriminator property.
		/// </summary>
		internal virtual void MetadataArrived(MetaColumn column, bool ignoreLogging)
        {
            scale = column.Scale;
            length = column.Length;
            isCalculated = column.IsCalculated;
            isCaseSensitive = column.IsCaseSensitive ?? PersistenceInfo<TData>.IsCaseSensitive;
            isNullable = column.IsNullable;
            logChanges = ignoreLogging ? LogChangesKind.Never : column.LogChanges;
            primaryKeyFieldIndex = column.PrimaryKeyIndex;
            isDiscriminatorField = PersistenceInfo<TData>.EntityInfos.Any(info => info.Discriminator?.PropertyName == MemberName);
            // Length is capped by Check.GetPrecision for the data type, and then the range is
            // derived. For example, length 5 and scale 2 give (10^5 - 1) / 10^2 = 999.99, so
            // values from -999.99 to 999.99 pass. A result above decimal.MaxValue is clamped.
            if (length > 0 && scale >= 0 && (column.DataType == typeof(decimal) || column.DataType == typeof(long)))
            {
                length = Math.Min(length, Check.GetPrecision(column.DataType));
                var max = (Math.Pow(10, length) - 1) / Math.Pow(10, scale);
                maxValue = max > (double)decimal.MaxValue ? decimal.MaxValue : (decimal)max;
                minValue = -MaxValue;
            }
            // Set last, so ExistsInTable and GetReadOnly count the member as present only after
            // every field above is filled.
            metaDataFetched = true;
        }
        internal virtual void ReadXmlContent(TData data, XmlReader reader)
        {
            Check.Argument(reader, nameof(reader));
            string xmlValue = reader.Value;
            // An empty XML value is passed on as null, so derived readers handle it like a missing
            // value.
            if (xmlValue.IsNullOrEmpty())
            {
                xmlValue = null;
            }
            ReadStringContent(data, xmlValue);
        }
        internal virtual bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo) => false;
        /// <summary>
        /// decimal.Round accepts only scales 0 to 28, so any other scale returns the value
        /// unchanged. With scale 2, 1.005 becomes 1.01 and -1.005 becomes -1.01, because midpoints
        /// round away from zero.
        /// </summary>
        internal decimal InternalRound(decimal value)
        {
            var scale = Scale;
            return scale > 28 || scale < 0 ? value : decimal.Round(value, Scale, MidpointRounding.AwayFromZero);
        }
        internal decimal? InternalRound(decimal? value) => value == null ? value : InternalRound(value.Value);
        /// <summary>
        /// When a metadata request succeeded but this member got no column data, the check is
        /// skipped and null is returned. Otherwise the value is held against the derived range:
        /// 1000 against a 999.99 limit gives ValueTooBig.
        /// </summary>
        internal Exception InternalValidate(decimal value)
        {
            if (metaDataRequested && !metaDataFetched)
                return null;
            EnsureMetadataLoaded();
            if (maxValue != 0 || minValue != 0)
            {
                if (value < minValue)
                    return ValueTooSmall(value);
                if (value > maxValue)
                    return ValueTooBig(value);
            }
            return null;
        }
        internal Exception InternalValidate(long value) => InternalValidate((decimal)value);
        /// <summary>
        /// Null and empty strings are rejected only for non-nullable members. A positive Length
        /// caps the text, so with Length 10 an 11-character string yields ValueTooBig; a zero or
        /// negative Length skips the length check.
        /// </summary>
        internal Exception InternalValidate(string value)
        {
            if (value.IsNullOrEmpty())
                return IsNullable ? null : ValueIsNull();
            return Length > 0 && value.Length > Length ? ValueTooBig(value) : null;
        }
    }
}
