using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;

namespace Jaltalia.Mapping.Internal
{
    #region DictionaryDataMapperBase class

    /// <summary>
    /// Two-way map between field values and members of a non-flags enum.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class DictionaryDataMapperBase<TField, TEnum> : IDictionaryDataMapper
        where TEnum : struct, IComparable
    {
        #region Properties

        /// <summary>
        /// Taken from a DefaultValue attribute on the enum type, if present. It is used only for
        /// non-null fields that have no mapping.
        /// </summary>
        private static readonly TEnum? defaultValue = typeof(TEnum).GetCustomAttributes<System.ComponentModel.DefaultValueAttribute>(false)
            .Select(attr => attr.Value)
            .OfType<TEnum>()
            .Select(e => new TEnum?(e))
            .FirstOrDefault();

        /// <summary>
        /// Sorted list of Enum/Field pairs.
        /// </summary>
        private readonly SortedList<TField, TEnum> enums;

        /// <summary>
        /// Comparer used to determine if two fields are equal.
        /// </summary>
        private readonly IEqualityComparer<TField> fieldEqualityComparer;

        #endregion

        #region Constructors

        /// <summary>
        /// Uses the default equality comparison and default ordering for fields.
        /// </summary>
        protected DictionaryDataMapperBase()
            : this(
                EqualityComparer<TField>.Default,
                Comparer<TField>.Default)
        {
        }

        /// <summary>
        /// Sorted list of Enum/Field inverse pairs. This is used when mapping an enum value to a field.
        /// </summary>
        private readonly SortedList<TEnum, TField> enumsInverse = new SortedList<TEnum, TField>();

        protected DictionaryDataMapperBase(IEqualityComparer<TField> fieldEqualityComparer,
            IComparer<TField> fieldComparer)
        {
            // Flags enums are rejected because a combined value would have no single field.
            if (typeof(TEnum).IsDefined(typeof(FlagsAttribute), false))
            {
                throw new NotSupportedException(JaltaliaErrors.FlagsNotSupported.FormatWith(typeof(TEnum).GetShortTypeName()));
            }

            this.fieldEqualityComparer = fieldEqualityComparer;
            enums = new SortedList<TField, TEnum>(fieldComparer);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a field/enum pair to the mapper.
        /// </summary>
        /// <param name="field">The field value to add.</param>
        /// <param name="enumValue">The enum value to add.</param>
        protected void AddMapping(TField field, TEnum enumValue)
        {
            // Null fields are ignored. A field that is already mapped is skipped, so the first
            // mapping wins instead of SortedList.Add throwing on a duplicate.
            if (field == null) return;
            if (!IsValidField(field))
            {
                enums.Add(field, enumValue);
                // A member may be reached from several fields, but only its first field is used by
                // ToField.
                if (!IsValidMember(enumValue))
                {
                    enumsInverse.Add(enumValue, field);
                }
            }
        }

        /// <summary>
        /// Equality check for two fields.
        /// </summary>
        /// <param name="first">The first field.</param>
        /// <param name="second">The second field.</param>
        /// <param name="allRows">Not used by this mapper.</param>
        public bool EqualsField(TField first, TField second, bool allRows)
        {
            // Uses the equality comparer from construction, which can differ from the ordering
            // comparer used for lookups.
            return fieldEqualityComparer.Equals(first, second);
        }

        /// <summary>
        /// Check if the field has a mapping associated with it. If so, it is valid for this mapper.
        /// Null is not valid for this mapper.
        /// </summary>
        /// <param name="field">The field value.</param>
        public bool IsValidField(TField field)
        {
            // Lookups use the field comparer, so with a case-insensitive comparer "A" and "a" are
            // the same field.
            return field != null && enums.ContainsKey(field);
        }

        /// <summary>
        /// Checks if the enum has a corresponding field for it. If it is possible to do the mapping.
        /// </summary>
        /// <param name="enumValue"></param>
        public bool IsValidMember(TEnum enumValue)
        {
            return enumsInverse.ContainsKey(enumValue);
        }

        object IDictionaryDataMapper.ToField(object enumValue, bool throwExceptionOnError)
        {
            // Passing an object that is not a boxed TEnum throws InvalidCastException.
            return ToField((TEnum)enumValue, throwExceptionOnError);
        }

        /// <summary>
        /// Converts an enum value to its mapped field.
        /// </summary>
        /// <param name="enumValue">The Enum value</param>
        /// <param name="throwExceptionOnError">Should an exception be thrown when an enum is mapped to an invalid field.</param>
        public TField ToField(TEnum enumValue, bool throwExceptionOnError)
        {
            // Unmapped members return default(TField), which is null for strings, unless throwing
            // was requested.
            if (enumsInverse.TryGetValue(enumValue, out var field))
            {
                return field;
            }

            if (throwExceptionOnError)
            {
                throw new ArgumentException(JaltaliaErrors.EnumToFieldError.FormatWith(typeof(TEnum).GetShortTypeName(),
                    enumValue));
            }

            return default(TField);
        }

        public TEnum ToMember(TField field)
        {
            // Null maps to default(TEnum) and deliberately bypasses DefaultValue.
            if (field == null) return default(TEnum);

            // For unknown fields, DefaultValue takes priority, with default(TEnum) as the
            // fallback.
            return enums.TryGetValue(field, out var value) ? value : defaultValue ?? new TEnum();
        }

        /// <summary>
        /// Given a field, this function returns its corresponding enum.
        /// </summary>
        /// <param name="field"></param>
        object IDictionaryDataMapper.ToMember(object field)
        {
            return ToMember((TField)field);
        }

        /// <summary>
        /// Members are never null, because unknown or null fields fall back to a value.
        /// </summary>
        public bool IsMemberNullable => false;

        public TEnum? DefaultValue => defaultValue;
        #endregion
    }
    #endregion
}
