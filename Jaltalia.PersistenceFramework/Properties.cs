using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Mapping.Internal;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Security;
using Jaltalia.Security.Cryptography;
using Jaltalia.ServiceModel;
using Jaltalia.Xml;
using System.ComponentModel;
using static System.Globalization.CultureInfo;

namespace Jaltalia.PersistenceFramework
{
    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class Properties<TData> where TData : class, new()
    {
        /// <summary>
        /// 
        /// </summary>
        protected Properties() { }

        #region Nested Types

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class AnonymizedStringMemberInfo : StringMemberInfo, IAnonymizedMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            AnonymizedStringMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringTrimOption.None)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trimOption">Options for trimming spaces (both ends)</param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            AnonymizedStringMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, StringTrimOption trimOption)
                : base(memberName, dbFieldName, getter, setter, trimOption)
            { }

            internal override string GetMemberValue(TData data)
            {
                // For an anonymised record the stored text is never returned; every read yields
                // the same fixed placeholder.
                if (PersistenceInfo<TData>.IsAnonymized(data))
                    return InternalMessages.AnonymizedStringValue;
                else
                    return base.GetMemberValue(data);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <remarks>
        /// Calculation of the field value in the Property expressions supports the types
        /// <see cref="Short"/>, <see cref="Int32"/>, <see cref="Int64"/>, <see cref="Decimal"/>, <see cref="Double"/> and <see cref="Single"/>
        /// the default value is False = 0, True = 1.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class BoolMemberInfo : DataMemberInfo<TData, bool?, bool>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            BoolMemberInfo(string memberName, string dbFieldName, Func<TData, bool?> getter, Action<TData, bool?> setter)
                : base(memberName, dbFieldName, getter, setter, ValueMapper<bool>.Default)
            { }

            /// <summary>
            /// Convert.ToBoolean treats any non-zero number as true; strings must read "True" or
            /// "False".
            /// </summary>
            internal sealed override bool FromObject(object value) => Convert.ToBoolean(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out bool? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(bool? value) => null;

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return 1; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return 0; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class IsAnonymizedBoolMemberInfo : BoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            IsAnonymizedBoolMemberInfo(string memberName, string dbFieldName, Func<TData, bool?> getter, Action<TData, bool?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// The stored flag itself tells whether the record is anonymised.
            /// </summary>
            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <remarks>
        /// Calculation of the field value in the Property expressions supports the types
        /// <see cref="Short"/>, <see cref="Int32"/>, <see cref="Int64"/>, <see cref="Decimal"/>, <see cref="Double"/> and <see cref="Single"/>
        /// the default value is False = 0, True = 1.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class NullableBoolMemberInfo : DataMemberInfo<TData, bool?, bool?>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableBoolMemberInfo(string memberName, string dbFieldName, Func<TData, bool?> getter, Action<TData, bool?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableMapper<bool>.Default)
            { }

            internal sealed override bool? FromObject(object value) => Convert.ToBoolean(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out bool? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(bool? value) => null;

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return 1; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return 0; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableIsAnonymizedBoolMemberInfo : NullableBoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableIsAnonymizedBoolMemberInfo(string memberName, string dbFieldName, Func<TData, bool?> getter, Action<TData, bool?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// A null flag counts as not anonymised.
            /// </summary>
            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data).GetValueOrDefault(); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TRootEntity"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LongCopyMemberInfo<TRootEntity> : LongMemberInfo where TRootEntity : class, IAggregateRoot
        {
            private readonly Func<TRootEntity, long?> sourceGetter;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="sourceGetter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongCopyMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, Func<TRootEntity, long?> sourceGetter)
                : base(memberName, dbFieldName, getter, setter)
            {
                this.sourceGetter = sourceGetter;
            }

            /// <summary>
            /// Copies a value from the aggregate root into this record. It applies only when the
            /// root is a TRootEntity; any other root leaves the field unchanged.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                var root = aggregateRoot as TRootEntity;
                if (root == null)
                    return false;

                var value = sourceGetter(root);
                // Nullable comparison: two nulls count as equal, so nothing is written. The return
                // value is true only when the field really changed.
                if (GetFieldValue(data) == value)
                    return false;

                SetFieldValue(data, value);
                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TRootEntity"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class StringCopyMemberInfo<TRootEntity> : StringMemberInfo where TRootEntity : class, IAggregateRoot
        {
            private readonly Func<TRootEntity, string> sourceGetter;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="sourceGetter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringCopyMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, Func<TRootEntity, string> sourceGetter)
                : base(memberName, dbFieldName, getter, setter)
            {
                this.sourceGetter = sourceGetter;
            }

            /// <summary>
            /// Same as the long copy: applies only to TRootEntity roots and writes only when the
            /// value differs.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                var root = aggregateRoot as TRootEntity;
                if (root == null)
                    return false;

                var value = sourceGetter(root);
                // String comparison is ordinal; null equals null.
                if (GetFieldValue(data) == value)
                    return false;

                SetFieldValue(data, value);
                return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class CreationDateTimeMemberInfo : DateTimeMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public CreationDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public sealed override DateTime? DefaultValue => EnvironmentHelper.Now.InternalRound();

            /// <summary>
            /// Creation stamps are always read-only, and since IsDefault is always false the value
            /// is never treated as unset.
            /// </summary>
            internal sealed override bool GetReadOnly() => true;

            internal sealed override bool IsDefault(TData data) => false;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class NullableCreationDateTimeMemberInfo : NullableDateTimeMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableCreationDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public sealed override DateTime? DefaultValue => EnvironmentHelper.Now.InternalRound();

            internal sealed override bool GetReadOnly() => true;

            internal sealed override bool IsDefault(TData data) => false;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class CreationUserMemberInfo : DataMemberInfo<TData, string, string>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            CreationUserMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringMapper.Default)
            { }

            /// <summary>
            /// 
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string DefaultValue => RoundValue(PermissionContext.CurrentUser.UserPrincipalName);

            /// <summary>
            /// Objects are converted with ToString and then cut to Length, so values read back
            /// never exceed the field size.
            /// </summary>
            internal override string FromObject(object value) => RoundValue(value != null ? value.ToString() : null);

            /// <summary>
            /// The user stamp is always read-only and never counts as default.
            /// </summary>
            internal sealed override bool GetReadOnly() => true;

            internal sealed override bool IsDefault(TData data) => false;

            /// <summary>
            /// A user stamp can never be part of a key.
            /// </summary>
            internal sealed override void SetKey(TData data, object key) => throw CannotBeKey();

            /// <summary>
            /// Base rounding runs first, then the result is cut to the field Length. Example:
            /// Length 5 turns "abcdefg" into "abcde". Null and shorter values are unchanged.
            /// </summary>
            internal override string RoundValue(string value)
            {
                value = base.RoundValue(value);

                if (value == null || value.Length < Length)
                    return value;

                return value.Substring(0, Length);
            }

            /// <summary>
            /// Parsing never fails; any expression, including null, is accepted after truncation.
            /// </summary>
            internal sealed override bool TryParse(string expression, [MaybeNullWhen(false)] out string value)
            {
                value = RoundValue(expression);
                return true;
            }

            internal sealed override Exception ValidateCore(string value) => null;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class DateMemberInfo : DataMemberInfo<TData, DateTime?, DateTime>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            DateMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, DateMapper.Default)
            { }

            /// <summary>
            /// The time of day is dropped, so only the date part is kept.
            /// </summary>
            internal sealed override DateTime FromObject(object value) => Convert.ToDateTime(value, InvariantCulture).Date;

            /// <summary>
            /// Rounding drops the time of day; null stays null.
            /// </summary>
            internal sealed override DateTime? RoundValue(DateTime? value) => value?.Date;

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value))
                    return false;

                return true;
            }

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableDateMemberInfo : DataMemberInfo<TData, DateTime?, DateTime?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableDateMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableDateMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime? FromObject(object value) => RoundValue(Convert.ToDateTime(value, InvariantCulture));

            internal sealed override DateTime? RoundValue(DateTime? value) => value?.Date;

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value))
                    return false;
                // After a successful parse the value is non-null, and its time of day is removed
                // here.
                value = value.Value.Date;
                return true;
            }

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class DateTimeMemberInfo : DataMemberInfo<TData, DateTime?, DateTime>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            DateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, DateTimeMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime FromObject(object value) => Convert.ToDateTime(value, InvariantCulture).InternalRound();

            internal sealed override DateTime? RoundValue(DateTime? value) => value.InternalRound();

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(DateTime? value) => ValidateInternal(value, this);

            /// <summary>
            /// Shared by the date, time and timespan members. Null is valid, and the lower bound is
            /// the OLE Automation zero date, 30 December 1899 at midnight. Earlier values yield a
            /// value-too-small error.
            /// </summary>
            internal static Exception ValidateInternal(DateTime? value, MemberInformation<TData> member)
            {
                if (value == null || value.Value >= minDateTime)
                    return null;
                return member.ValueTooSmall(value);
            }

            /// <summary>
            /// FromOADate(0) is 30 December 1899, 00:00.
            /// </summary>
            private static readonly DateTime minDateTime = DateTime.FromOADate(0);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class NullableDateTimeMemberInfo : DataMemberInfo<TData, DateTime?, DateTime?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableDateTimeMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime? FromObject(object value) => Convert.ToDateTime(value, InvariantCulture).InternalRound();

            internal sealed override DateTime? RoundValue(DateTime? value) => value.InternalRound();

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class DecimalMemberInfo : DataMemberInfo<TData, decimal?, decimal>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            DecimalMemberInfo(string memberName, string dbFieldName, Func<TData, decimal?> getter, Action<TData, decimal?> setter)
                : base(memberName, dbFieldName, getter, setter, ValueMapper<decimal>.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override decimal FromObject(object value) => Convert.ToDecimal(value, InvariantCulture);

            internal sealed override decimal? RoundValue(decimal? value) => InternalRound(value);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out decimal? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(decimal? value) => InternalValidate(value.Value);

            /// <summary>
            /// The minimal valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new decimal MinValue { get { return base.MinValue; } }

            /// <summary>
            /// The maximum valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new decimal MaxValue { get { return base.MaxValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableDecimalMemberInfo : DataMemberInfo<TData, decimal?, decimal?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableDecimalMemberInfo(string memberName, string dbFieldName, Func<TData, decimal?> getter, Action<TData, decimal?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableMapper<decimal>.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override decimal? FromObject(object value) => Convert.ToDecimal(value, InvariantCulture);

            internal sealed override decimal? RoundValue(decimal? value) => InternalRound(value);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out decimal? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(decimal? value) => InternalValidate(value.Value);

            /// <summary>
            /// The minimal valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new decimal MinValue { get { return base.MinValue; } }

            /// <summary>
            /// The maximum valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new decimal MaxValue { get { return base.MaxValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class EncryptedStringMemberInfo : StringMemberInfo
        {
            /// <summary>
            /// Static AES encryption key. If no key is set, a fixed number of * characters is returned as string value.
            /// </summary>
            public string EncryptionKey { get; set; }

            private readonly Lazy<string> obfuscatedValue;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            EncryptedStringMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringTrimOption.None)
            {
                // Lazy so that Length is read on first use rather than at construction.
                obfuscatedValue = new Lazy<string>(() => new string('*', Length));
            }

            /// <summary>
            /// Reads the stored cipher text and returns plain text. Empty values pass through, a
            /// missing key yields a mask, and otherwise the value is decrypted with the record's
            /// salt.
            /// </summary>
            internal override string GetMemberValue(TData data)
            {
                var value = base.GetMemberValue(data);
                if (value.IsNullOrEmpty()) 
                    return value;

                // Without a key, non-empty values are not decrypted. Instead they read as a row of
                // '*' as long as the field Length, for example Length 8 gives "********".
                if (EncryptionKey.IsNullOrEmpty()) 
                    return obfuscatedValue.Value;

                CheckEncryptionKey();
                var salt = PersistenceInfo<TData>.GetSalt(data);
                try
                {
                    return AesEncryption.Decrypt(value, EncryptionKey, salt, System.Text.Encoding.UTF8);
                }
                catch (FormatException e)
                {
                    // Only FormatException from decryption is wrapped, adding the field's display
                    // name. Other exceptions propagate unchanged.
                    throw new InvalidOperationException(InternalErrors.CannotDecryptValue.FormatWith(DisplayName), e);
                }
            }

            internal override bool SetEntityProperty<TEntity>(TEntity entity, string member, bool setNull, bool suppressMemberChanged)
            {
                // Null or empty input is stored as null without encryption. This matches
                // GetMemberValue, which returns null or empty stored values unchanged.
                if (setNull || member.IsNullOrEmpty())
                    return base.SetEntityProperty(entity, null, true, suppressMemberChanged);

                // Writing a non-empty value without a key throws here, before any salt is created
                // on the entity.
                CheckEncryptionKey();
                var salt = PersistenceInfo<TData>.GetOrCreateSalt(entity);
                // The salt is obtained (or created) before encrypting, and the same salt is read
                // back in GetMemberValue to decrypt. The plain text is UTF-8 encoded on both
                // sides, so these two calls must stay in step.
                return base.SetEntityProperty(entity, AesEncryption.Encrypt(member, System.Text.Encoding.UTF8, EncryptionKey, salt), false, suppressMemberChanged);
            }

            /// <summary>
            /// A field without a key is always read-only, in addition to whatever the base class
            /// decides.
            /// </summary>
            internal override bool GetReadOnly() => base.GetReadOnly() || EncryptionKey.IsNullOrEmpty();

            private void CheckEncryptionKey()
            {
                // Null and empty keys are both treated as not set.
                if (EncryptionKey.IsNullOrEmpty())
                    throw new InvalidOperationException(InternalErrors.EncryptionKeyNotSet.FormatWith(DisplayName));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class GuidMemberInfo : DataMemberInfo<TData, Guid?, Guid>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            GuidMemberInfo(string memberName, string dbFieldName, Func<TData, Guid?> getter, Action<TData, Guid?> setter)
                : base(memberName, dbFieldName, getter, setter, ValueMapper<Guid>.Default)
            { }

            /// <summary>
            /// Never throws on bad input. A Guid is returned as is, a parsable string is parsed,
            /// and null or anything unparsable gives Guid.Empty.
            /// </summary>
            internal sealed override Guid FromObject(object value)
            {
                Guid result;
                if (value is Guid)
                    return (Guid)value;
                if (value != null)
                    if (Guid.TryParse(value.ToString(), out result))
                        return result;
                return Guid.Empty;
            }

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out Guid? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(Guid? value) => null;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableGuidMemberInfo : DataMemberInfo<TData, Guid?, Guid?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableGuidMemberInfo(string memberName, string dbFieldName, Func<TData, Guid?> getter, Action<TData, Guid?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableMapper<Guid>.Default)
            { }

            internal sealed override Guid? FromObject(object value)
            {
                if (value == null)
                    return null;

                Guid result;
                if (value is Guid)
                {
                    result = (Guid)value;
                    return result;
                }
                if (value is Guid?)
                    return (Guid?)value;
                Guid? valueGuid;
                // Unparsable input gives null rather than an exception.
                if (Parser.TryParse(value.ToString(), out valueGuid))
                    return valueGuid;
                return null;
            }

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out Guid? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(Guid? value) => null;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class ImageMemberInfo : BlobMemberInfo<TData, Image>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            ImageMemberInfo(string memberName, string dbFieldName, Func<TData, Blob> getter, Action<TData, Blob> setter)
                : base(memberName, dbFieldName, getter, setter, ImageMapper.Default)
            { }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LastChangeDateTimeMemberInfo : CreationDateTimeMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LastChangeDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// Each call takes a fresh rounded current time from DefaultValue and writes it unless
            /// it equals the stored value.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                var value = DefaultValue;
                if (GetFieldValue(data) == value)
                    return false;

                SetFieldValue(data, value);
                return true;
            }

            internal sealed override bool ExcludeFromWhere => true;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableLastChangeDateTimeMemberInfo : NullableCreationDateTimeMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLastChangeDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// Same as the non-nullable variant: each call stamps the current rounded time.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                var value = DefaultValue;
                if (GetFieldValue(data) == value)
                    return false;

                SetFieldValue(data, value);
                return true;
            }

            internal sealed override bool ExcludeFromWhere => true;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LastChangeUserMemberInfo : CreationUserMemberInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LastChangeUserMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// Each call stamps the current user's principal name, truncated to Length, and writes
            /// only when it differs from the stored value.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                var value = DefaultValue;
                if (GetFieldValue(data) == value)
                    return false;

                SetFieldValue(data, value);
                return true;
            }

            internal sealed override bool ExcludeFromWhere => true;
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class LongBoolMemberInfo : DataMemberInfo<TData, long?, bool>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, LongBoolMapper.Default)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, long[] trueValues, long[] falseValues)
                : base(memberName, dbFieldName, getter, setter, new LongBoolMapper(
                    JaltaliaAssert.IsNotNull(falseValues, nameof(falseValues)),
                    JaltaliaAssert.IsNotNull(trueValues, nameof(trueValues)))
                )
            { }

            internal sealed override bool FromObject(object value) => Convert.ToBoolean(value, InvariantCulture);

            /// <summary>
            /// The number must parse and be one of the mapper's accepted field values, so for
            /// example 5 fails when only 0 and 1 are configured.
            /// </summary>
            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value)
                => Parser.TryParse(expression, out value) && value.HasValue && Mapper.IsValidField(value);

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return ((IBooleanInfo)Mapper).TrueValue; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return ((IBooleanInfo)Mapper).FalseValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class IsAnonymizedLongBoolMemberInfo : LongBoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            IsAnonymizedLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            IsAnonymizedLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, long[] trueValues, long[] falseValues)
                : base(memberName, dbFieldName, getter, setter, trueValues, falseValues)
            { }

            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data); }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class NullableLongBoolMemberInfo : DataMemberInfo<TData, long?, bool?>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableLongBoolMapper.Default)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, long[] trueValues, long[] falseValues)
                : base(memberName, dbFieldName, getter, setter, new NullableLongBoolMapper(falseValues, trueValues))
            { }

            /// <summary>
            /// Null stays null; other values go through Convert.ToBoolean, where any non-zero
            /// number is true.
            /// </summary>
            internal sealed override bool? FromObject(object value) => value == null ? default(bool?) : Convert.ToBoolean(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [MaybeNullWhen(false)] out long? value)
            {
                // Empty input is accepted as null, unlike the non-nullable variant.
                if (expression.IsNullOrEmpty())
                {
                    value = null;
                    return true;
                }
                return Parser.TryParse(expression, out value) && value.HasValue && Mapper.IsValidField(value);
            }

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return ((IBooleanInfo)Mapper).TrueValue; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return ((IBooleanInfo)Mapper).FalseValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableIsAnonymizedLongBoolMemberInfo : NullableLongBoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableIsAnonymizedLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableIsAnonymizedLongBoolMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, long[] trueValues, long[] falseValues)
                : base(memberName, dbFieldName, getter, setter, trueValues, falseValues)
            { }

            /// <summary>
            /// A null flag counts as not anonymised.
            /// </summary>
            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data).GetValueOrDefault(); }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LongDateTimeMemberInfo : DataMemberInfo<TData, long?, DateTime>
        {
            private const long minUnixDateTime = 0;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="useMilliseconds"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public
            LongDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, bool useMilliseconds)
                : base(memberName, dbFieldName, getter, setter, useMilliseconds ? LongDateTimeMapper.Milliseconds : LongDateTimeMapper.Seconds)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime FromObject(object value) => Convert.ToDateTime(value, InvariantCulture).InternalRound();

            /// <summary>
            /// Stored numbers are not rounded; only DateTime inputs are rounded in FromObject.
            /// </summary>
            internal sealed override long? RoundValue(long? value) => value;

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(long? value) => ValidateInternal(value, this);

            /// <summary>
            /// Null is valid, and the stored number must not be negative. Example: -1 fails and 0
            /// passes.
            /// </summary>
            internal static Exception ValidateInternal(long? value, MemberInformation<TData> member)
            {
                if (value == null || value.Value >= minUnixDateTime)
                    return null;
                return member.ValueTooSmall(value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableLongDateTimeMemberInfo : DataMemberInfo<TData, long?, DateTime?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="useMilliseconds"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLongDateTimeMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter, bool useMilliseconds)
                : base(memberName, dbFieldName, getter, setter, useMilliseconds ? NullableLongDateTimeMapper.Milliseconds : NullableLongDateTimeMapper.Seconds)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime? FromObject(object value) => Convert.ToDateTime(value, InvariantCulture).InternalRound();

            internal sealed override long? RoundValue(long? value) => value;

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(long? value) => LongDateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LongEnumMemberInfo<TEnum> : DataMemberInfo<TData, long?, TEnum> where TEnum : struct, Enum
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongEnumMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, LongEnumMapper<TEnum>.Default)
            { }

            /// <summary>
            /// Input is converted through Int64, so string input must be numeric, not an enum name.
            /// </summary>
            internal sealed override TEnum FromObject(object value) => (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value, InvariantCulture));

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value) => Parser.TryParse(expression, out value) && value.HasValue && Mapper.IsValidField(value);

            /// <summary>
            /// Empty XML leaves the field unchanged. A number is stored when it is a valid enum
            /// value, or when the string enum mapper of TEnum has a default value. Otherwise the
            /// input is rejected.
            /// </summary>
            internal sealed override void ReadStringContent(TData data, string xmlValue)
            {
                if (xmlValue.IsNullOrEmpty()) return;

                long tmp;
                if (Parser.TryParse(xmlValue, out tmp))
                {
                    // When that default exists, numbers outside the enum are still stored
                    // unchanged.
                    if (LongEnumMapper<TEnum>.Default.IsValidField(tmp) || StringEnumMapper<TEnum>.Default.DefaultValue.HasValue)
                    {
                        SetFieldValue(data, tmp);
                        return;
                    }
                }
                throw ExceptionBuilder.WrongXmlFormat<TEnum>(xmlValue, DbFieldName);
            }

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableLongEnumMemberInfo<TEnum> : DataMemberInfo<TData, long?, TEnum?> where TEnum : struct, Enum
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLongEnumMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableLongEnumMapper<TEnum>.Default)
            { }

            internal sealed override TEnum? FromObject(object value) => value == null
                ? default(TEnum?)
                : (TEnum?)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value, InvariantCulture));

            internal sealed override bool TryParse(string expression, [MaybeNullWhen(false)] out long? value)
            {
                if (expression.IsNullOrEmpty())
                {
                    value = null;
                    return true;
                }
                // Empty input means null and is accepted. Any other number must be valid for the
                // mapper.
                return Parser.TryParse(expression, out value) && Mapper.IsValidField(value);
            }

            /// <summary>
            /// Same rules as the non-nullable variant. Empty XML does not set the field to null; it
            /// leaves the field as it was.
            /// </summary>
            internal sealed override void ReadStringContent(TData data, string xmlValue)
            {
                if (xmlValue.IsNullOrEmpty()) return;

                long tmp;
                if (Parser.TryParse(xmlValue, out tmp))
                {
                    if (LongEnumMapper<TEnum>.Default.IsValidField(tmp) || StringEnumMapper<TEnum>.Default.DefaultValue.HasValue)
                    {
                        SetFieldValue(data, tmp);
                        return;
                    }
                }
                throw ExceptionBuilder.WrongXmlFormat<TEnum>(xmlValue, DbFieldName);
            }

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class LongMemberInfo : DataMemberInfo<TData, long?, long>, IKeyIncrementor<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, ValueMapper<long>.Default)
            { }

            internal sealed override long FromObject(object value) => Convert.ToInt64(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);

            /// <summary>
            /// The minimal valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new long MinValue { get { return (long)base.MinValue; } }

            /// <summary>
            /// The maximum valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new long MaxValue { get { return (long)base.MaxValue; } }

            long IKeyIncrementor<TData>.GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows)
            {
                Check.Argument(rows, nameof(rows));
                // Max over nullable values ignores nulls. An empty sequence or all-null rows give
                // null, which becomes 0, and negative keys are clamped to 0. Example: keys 3,
                // null, 7 give 7; keys -5, -2 give 0.
                return Math.Max(rows.Max(row => GetFieldValue(row[null])) ?? 0, 0L);
            }

            void IKeyIncrementor<TData>.SetAutoIncKey(long value, char leftPaddingChar, TData newData)
            {
                // Numeric keys ignore the padding char.
                SetFieldValue(newData, value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableLongMemberInfo : DataMemberInfo<TData, long?, long?>, IKeyIncrementor<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableLongMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableMapper<long>.Default)
            { }

            internal sealed override long? FromObject(object value) => Convert.ToInt64(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out long? value) => Parser.TryParse(expression, out value);

            internal sealed override Exception ValidateCore(long? value) => InternalValidate(value.Value);

            /// <summary>
            /// The minimal valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new long MinValue { get { return (long)base.MinValue; } }

            /// <summary>
            /// The maximum valid value
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public new long MaxValue { get { return (long)base.MaxValue; } }

            long IKeyIncrementor<TData>.GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows)
            {
                Check.Argument(rows, nameof(rows));
                // Same rule as the non-nullable variant: nulls are ignored, no rows give 0, and
                // the result is never negative.
                return Math.Max(rows.Max(row => GetFieldValue(row[null])) ?? 0, 0L);
            }

            void IKeyIncrementor<TData>.SetAutoIncKey(long value, char leftPaddingChar, TData newData)
            {
                SetFieldValue(newData, value);
            }
        }

        /// <summary>
        /// Trimestamp field or binary row version, maps to [TIMESTAMP]
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class RowVersionMemberInfo : BlobMemberInfo<TData, long>
        {
            /// <summary>
            /// Constructor - do not call
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            RowVersionMemberInfo(string memberName, string dbFieldName, Func<TData, Blob> getter, Action<TData, Blob> setter)
                : base(memberName, dbFieldName, getter, setter, RowVersionMapper.Default)
            { }

            /// <summary>
            /// Row versions are always read-only.
            /// </summary>
            internal sealed override bool GetReadOnly() => true;
        }

        /// <summary>
        /// Used for password hashing (use with care)
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class SaltStringMemberInfo : StringMemberInfo, ISaltStringMemberInfo<TData>
        {
            private bool isLengthChecked;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public SaltStringMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringTrimOption.None)
            { }

            string ISaltStringMemberInfo<TData>.GetSalt(TData data) => GetMemberValue(data);

            /// <summary>
            /// The salt is created lazily the first time an encrypted value is written for this
            /// entity. Once stored it is reused, so values already encrypted with it stay readable.
            /// </summary>
            string ISaltStringMemberInfo<TData>.GetOrCreateSalt<TEntity>(TEntity entity)
            {
                var value = GetMemberValue(entity.DataHolder);

                // A null or empty salt counts as missing and is replaced. An existing salt is
                // never regenerated here.
                if (value.IsNullOrEmpty())
                {
                    value = GenerateSalt();
                    // The new salt is written through the entity with suppressMemberChanged set to
                    // true before it is returned, so the caller encrypts with the same salt that
                    // is kept on the record.
                    SetEntityProperty(entity, value, false, true);
                }
                return value;
            }

            /// <summary>
            /// Produces 24 random bytes as Base64. Since 24 is divisible by 3, the text is always
            /// 24 / 3 * 4 = 32 characters with no padding. A column with Length below 32 could not
            /// hold it, so the first call rejects such a field before generating anything.
            /// </summary>
            private string GenerateSalt()
            {
                // Security requirement: 24 Bytes availability of the underlying field size, because AES256 requires key size of 32 Bytes: 3*8Bits = 24Bits = 4*6Bits, 4Bits=2Hex, 32Hex/2=16Bytes
                if (isLengthChecked == false && Length < 32) 
                    throw ExceptionBuilder.InvalidFrameworkUsage(InternalErrors.SaltFieldTooSmall);

                // The flag is set only after the Length check has passed once, so later calls skip
                // the check. A failed check leaves it false, so every call keeps throwing.
                isLengthChecked = true;
                var bytes = new Byte[24];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(bytes);

                // Example: 24 bytes become exactly 32 Base64 characters, which is the minimum
                // Length the check above demands.
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class StreamMemberInfo : BlobMemberInfo<TData, Stream>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StreamMemberInfo(string memberName, string dbFieldName, Func<TData, Blob> getter, Action<TData, Blob> setter)
                : base(memberName, dbFieldName, getter, setter, StreamMapper.Default)
            { }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class StringBoolMemberInfo : DataMemberInfo<TData, string, bool>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringBoolMapper.Default)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, string[] trueValues, string[] falseValues)
                : base(memberName, dbFieldName, getter, setter, new StringBoolMapper(falseValues, trueValues))
            { }

            internal sealed override bool FromObject(object value) => Convert.ToBoolean(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out string value)
            {
                // Empty input is rejected for the non-nullable variant, and other text must be one
                // of the mapper's accepted values.
                value = !expression.IsNullOrEmpty() && Mapper.IsValidField(expression) ? expression : null;
                return value != null;
            }

            internal sealed override Exception ValidateCore(string value) => InternalValidate(value);

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return ((IBooleanInfo)Mapper).TrueValue; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return ((IBooleanInfo)Mapper).FalseValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class IsAnonymizedStringBoolMemberInfo : StringBoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            IsAnonymizedStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            IsAnonymizedStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, string[] trueValues, string[] falseValues)
                : base(memberName, dbFieldName, getter, setter, trueValues, falseValues)
            { }

            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data); }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class NullableStringBoolMemberInfo : DataMemberInfo<TData, string, bool?>, IBooleanInfo
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, NullableStringBoolMapper.Default)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, string[] trueValues, string[] falseValues)
                : base(memberName, dbFieldName, getter, setter, new NullableStringBoolMapper(falseValues, trueValues))
            { }

            internal sealed override bool? FromObject(object value) => value == null ? default(bool?) : Convert.ToBoolean(value, InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out string value)
            {
                // Null and empty input are passed to the mapper, which alone decides whether they
                // are valid.
                bool result = Mapper.IsValidField(expression);
                value = result ? expression : null;
                return result;
            }

            internal sealed override Exception ValidateCore(string value) => InternalValidate(value);

            /// <summary>
            /// Field value for <code>true</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.TrueValue { get { return ((IBooleanInfo)Mapper).TrueValue; } }

            /// <summary>
            /// Field value for <code>false</code> expressions
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            object IBooleanInfo.FalseValue { get { return ((IBooleanInfo)Mapper).FalseValue; } }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableIsAnonymizedStringBoolMemberInfo : NullableStringBoolMemberInfo, IIsAnonymizedMemberInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableIsAnonymizedStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trueValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>true</code>, mustn't be <code>null</code></param>
            /// <param name="falseValues">Array containing the values which are to be interpreted as <see cref="Boolean"/> <code>false</code>, must be disjunct to <paramref name="trueValues"/>, mustn't be <code>null</code></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableIsAnonymizedStringBoolMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter, string[] trueValues, string[] falseValues)
                : base(memberName, dbFieldName, getter, setter, trueValues, falseValues)
            { }

            /// <summary>
            /// A null flag counts as not anonymised.
            /// </summary>
            bool IIsAnonymizedMemberInfo<TData>.IsAnonymized(TData data) { return GetMemberValue(data).GetValueOrDefault(); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class StringEnumMemberInfo<TEnum> : DataMemberInfo<TData, string, TEnum> where TEnum : struct, Enum
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringEnumMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, StringEnumMapper<TEnum>.Default)
            { }

            /// <summary>
            /// Conversion goes through Int64 as well, so objects must be numeric even though the
            /// column holds text.
            /// </summary>
            internal sealed override TEnum FromObject(object value) => (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value, InvariantCulture));

            /// <summary>
            /// Empty input is rejected, and other text must be a valid field value for the enum
            /// mapper.
            /// </summary>
            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out string value)
            {
                value = !expression.IsNullOrEmpty() && Mapper.IsValidField(expression) ? expression : null;
                return value != null;
            }

            /// <summary>
            /// Empty XML leaves the field unchanged. Text is stored when it is valid, or when the
            /// mapper has a default value. Otherwise the input is rejected.
            /// </summary>
            internal sealed override void ReadStringContent(TData data, string xmlValue)
            {
                if (xmlValue.IsNullOrEmpty()) return;

                if (StringEnumMapper<TEnum>.Default.IsValidField(xmlValue) || StringEnumMapper<TEnum>.Default.DefaultValue.HasValue)
                    SetFieldValue(data, xmlValue);
                else
                    throw ExceptionBuilder.WrongXmlFormat<TEnum>(xmlValue, DbFieldName);
            }

            internal sealed override Exception ValidateCore(string value) => InternalValidate(value);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableStringEnumMemberInfo<TEnum> : DataMemberInfo<TData, string, TEnum?> where TEnum : struct, Enum
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableStringEnumMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter, NullableStringEnumMapper<TEnum>.Default)
            { }

            internal sealed override TEnum? FromObject(object value) => value == null
                ? default(TEnum?)
                : (TEnum?)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value, InvariantCulture));

            internal sealed override bool TryParse(string expression, [MaybeNullWhen(false)] out string value)
            {
                // Empty input is accepted as null.
                if (expression.IsNullOrEmpty())
                {
                    value = null;
                    return true;
                }

                bool result = Mapper.IsValidField(expression);
                value = result ? expression : null;
                return result;
            }

            internal sealed override void ReadStringContent(TData data, string xmlValue)
            {
                if (xmlValue.IsNullOrEmpty()) return;

                if (StringEnumMapper<TEnum>.Default.IsValidField(xmlValue) || StringEnumMapper<TEnum>.Default.DefaultValue.HasValue)
                    SetFieldValue(data, xmlValue);
                else
                    throw ExceptionBuilder.WrongXmlFormat<TEnum>(xmlValue, DbFieldName);
            }

            internal sealed override Exception ValidateCore(string value) => InternalValidate(value);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class StringMemberInfo : DataMemberInfo<TData, string, string>, IKeyIncrementor<TData>
        {
            private readonly StringTrimOption trimOption;
            private readonly StringNormalizeOptions normalizeOptions;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            /// <param name="trimOption">Options for trimming spaces at the ends</param>
            /// <param name="normalizeOptions">Options for normalizing whitespace/double blanks etc.</param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringMemberInfo(
                string memberName, 
                string dbFieldName,
                Func<TData, string> getter, 
                Action<TData, string> setter, 
                StringTrimOption trimOption = StringTrimOption.None,
                StringNormalizeOptions normalizeOptions = StringNormalizeOptions.All
            )
                : base(memberName, dbFieldName, getter, setter, PersistenceInfo<TData>.IsCaseSensitive
                    ? StringMapper.Default
                    : StringMapper.DefaultIgnoreCase)
            {
                this.trimOption = trimOption;
                this.normalizeOptions = normalizeOptions;
            }

            internal sealed override string FromObject(object value)
            {
                // A Guid becomes 32 hex digits without hyphens ("N" format).
                if (value is Guid)
                    return ((Guid)value).ToString("N", InvariantCulture);
                return value?.ToString();
            }

            internal sealed override void MetadataArrived(MetaColumn column, bool ignoreLogging)
            {
                base.MetadataArrived(column, ignoreLogging);

                // The mapper is chosen again once column metadata arrives, because case
                // sensitivity known from the column may differ from the setting used at
                // construction.
                Mapper = IsCaseSensitive
                    ? StringMapper.Default
                    : StringMapper.DefaultIgnoreCase;
            }

            internal sealed override void ReadStringContent(TData data, string xmlValue)
            {
                // XML text is stored as is, without parsing or validation here.
                SetFieldValue(data, xmlValue);
            }

            /// <summary>
            /// Rounding for strings only trims, and only as trimOption says.
            /// </summary>
            internal sealed override string RoundValue(string value) => trimOption.Trim(value);

            internal sealed override bool TryParse(string expression, [MaybeNullWhen(false)] out string value)
            {
                // Parsing never fails; empty text becomes null.
                value = expression.IsNullOrEmpty() ? null : expression;
                return true;
            }

            internal sealed override Exception ValidateCore(string value) => InternalValidate(value);

            /// <summary>
            /// Whitespace normalisation happens before the base setter, so the stored value is the
            /// normalised one.
            /// </summary>
            internal override bool SetEntityProperty<TEntity>(TEntity entity, string member, bool setNull, bool suppressMemberChanged) =>
                base.SetEntityProperty(entity, member.Normalize(normalizeOptions), setNull, suppressMemberChanged);

            long IKeyIncrementor<TData>.GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows)
            {
                Check.Argument(rows, nameof(rows));

                long result = 0;
                foreach (var row in rows)
                {
                    long value;
                    // Values that do not parse as a number are skipped. Because result starts at
                    // 0, negative numbers never win. Example: "007", "abc", "12" give 12.
                    if (Parser.TryParse(GetFieldValue(row[null]), out value) && result < value)
                        result = value;
                }
                return result;
            }

            void IKeyIncrementor<TData>.SetAutoIncKey(long value, char leftPaddingChar, TData newData)
            {
                var tmp = value.ToString(InvariantCulture);
                // A padding char of 0 means no padding. Otherwise the number is padded to the
                // field Length, for example 42 with Length 6 and '0' gives "000042". A number
                // already as long as Length or longer is left as is.
                if (leftPaddingChar != (char)0)
                    tmp = tmp.PadLeft(this.Length, leftPaddingChar);

                SetFieldValue(newData, tmp);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class LongTenantMemberInfo : LongMemberInfo, ITenantFieldInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            LongTenantMemberInfo(string memberName, string dbFieldName, Func<TData, long?> getter, Action<TData, long?> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            /// <summary>
            /// Used only when tenant handling is disabled. It copies the aggregate root's own
            /// tenant value when the root's type has a tenant field and that value is a long.
            /// </summary>
            private bool CopyTenantFieldValue(TData data, IAggregateRoot aggregateRoot)
            {
                if (aggregateRoot == null)
                    return false;
                var fieldInfo = DataContextHelper.GetHelper(aggregateRoot.GetType()).TenantField;
                if (fieldInfo == null)
                    return false;
                var dbValue = fieldInfo.GetDbValue(aggregateRoot);
                // A tenant value of another type, or null, is not copied and reports no change.
                return dbValue is long value && SetValue(data, value);
            }

            object ITenantFieldInfo.GetTenantDbValue(ITenantInfo tenantInfo)
            {
                if (tenantInfo.IsNeutral)
                    return null;
                // The numerical identifier is handed to the database as an int. A neutral tenant
                // maps to null, meaning no tenant value.
                return (int)tenantInfo.Tenant.NumericalIdentifier;
            }

            ITenantInfo ITenantFieldInfo<TData>.GetTenantInfo(TData data)
            {
                var value = GetFieldValue(data);
                // A null field value means the neutral tenant. Otherwise the value is cast to int
                // to look up the tenant.
                return value == null
                    ? TenantManager.NeutralInfo
                    : TenantManager.GetTenantInfo((int)value.Value);
            }

            bool ITenantFieldInfo<TData>.SetTenantField(TData data, ITenantInfo tenantInfo)
            {
                return SetTenant(data, tenantInfo);
            }

            private bool SetTenant(TData data, ITenantInfo tenantInfo)
            {
                // A null tenant info is an error here. A neutral tenant leaves the field untouched
                // and reports no change.
                if (tenantInfo == null) throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemInternalError);
                if (tenantInfo.IsNeutral) return false;
                return SetValue(data, tenantInfo.Tenant.NumericalIdentifier);
            }

            private bool SetValue(TData data, long value)
            {
                var oldValue = GetFieldValue(data);
                // Returns true only when the value actually changed. Writing an equal value is
                // skipped and reported as false.
                if (oldValue == value) return false;
                SetFieldValue(data, value);
                return true;
            }

            /// <summary>
            /// With tenant handling disabled the value comes from the aggregate root. Otherwise it
            /// comes from the given tenant info, falling back to the root controller's tenant info
            /// when none is given.
            /// </summary>
            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                if (!TenantManager.Enabled)
                    return CopyTenantFieldValue(data, aggregateRoot);
                // The fallback applies only when no tenant info was passed and the root is
                // row-manager controlled. If neither holds, SetTenant throws on null.
                if (tenantInfo == null && aggregateRoot is IRowManagerControlled controlled)
                    tenantInfo = controlled.Controller.TenantInfo;
                return SetTenant(data, tenantInfo);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class StringTenantMemberInfo : StringMemberInfo, ITenantFieldInfo<TData>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            StringTenantMemberInfo(string memberName, string dbFieldName, Func<TData, string> getter, Action<TData, string> setter)
                : base(memberName, dbFieldName, getter, setter)
            { }

            private bool CopyTenantFieldValue(TData data, IAggregateRoot aggregateRoot)
            {
                if (aggregateRoot == null)
                    return false;
                var fieldInfo = DataContextHelper.GetHelper(aggregateRoot.GetType()).TenantField;
                if (fieldInfo == null)
                    return false;
                // Only string tenant values are copied; a value of any other type reports no
                // change.
                return (fieldInfo.GetDbValue(aggregateRoot) is string value) && SetValue(data, value);
            }

            object ITenantFieldInfo.GetTenantDbValue(ITenantInfo tenantInfo)
            {
                if (tenantInfo.IsNeutral)
                    return null;
                // A neutral tenant maps to null.
                return tenantInfo.Tenant.StringIdentifier;
            }

            ITenantInfo ITenantFieldInfo<TData>.GetTenantInfo(TData data)
            {
                var value = GetFieldValue(data);
                // Both null and empty strings mean the neutral tenant.
                return value.IsNullOrEmpty()
                    ? TenantManager.NeutralInfo
                    : TenantManager.GetTenantInfo(value);
            }

            bool ITenantFieldInfo<TData>.SetTenantField(TData data, ITenantInfo tenantInfo)
            {
                return SetTenant(data, tenantInfo);
            }

            private bool SetTenant(TData data, ITenantInfo tenantInfo)
            {
                // A null tenant info throws, and a neutral tenant leaves the field unchanged.
                if (tenantInfo == null) throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemInternalError);
                if (tenantInfo.IsNeutral) return false;
                return SetValue(data, tenantInfo.Tenant.StringIdentifier);
            }

            private bool SetValue(TData data, string value)
            {
                var oldValue = GetFieldValue(data);
                // String equality is ordinal here, so values differing only in case count as a
                // change.
                if (oldValue == value) return false;
                SetFieldValue(data, value);
                return true;
            }

            internal sealed override bool SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
            {
                // Same ordering as the long variant: copy from the root when tenant handling is
                // disabled, else use the tenant info, with the controller as fallback.
                if (!TenantManager.Enabled)
                    return CopyTenantFieldValue(data, aggregateRoot);
                if (tenantInfo == null && aggregateRoot is IRowManagerControlled controlled)
                    tenantInfo = controlled.Controller.TenantInfo;
                return SetTenant(data, tenantInfo);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class TimeMemberInfo : DataMemberInfo<TData, DateTime?, DateTime>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            TimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, TimeMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            /// <summary>
            /// Conversion throws when the value cannot become a DateTime.
            /// </summary>
            internal sealed override DateTime FromObject(object value) => (DateTime)Convert.ChangeType(value, typeof(DateTime), InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value)) return false;
                value = value.Value;
                return true;
            }

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableTimeMemberInfo : DataMemberInfo<TData, DateTime?, DateTime?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableTimeMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableTimeMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override DateTime? FromObject(object value) => value == null
                ? default(DateTime?)
                : (DateTime)Convert.ChangeType(value, typeof(DateTime), InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value)) return false;
                value = value.Value;
                return true;
            }
            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class TimeSpanMemberInfo : DataMemberInfo<TData, DateTime?, TimeSpan>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            TimeSpanMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, TimeSpanMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            /// <summary>
            /// Conversion throws when the value cannot become a TimeSpan.
            /// </summary>
            internal sealed override TimeSpan FromObject(object value) => (TimeSpan)Convert.ChangeType(value, typeof(TimeSpan), InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value)) return false;
                value = value.Value;
                return true;
            }

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        /// <summary>
        /// 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed class NullableTimeSpanMemberInfo : DataMemberInfo<TData, DateTime?, TimeSpan?>
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="memberName">Name to be used when selecting members using the Mapper-Framework</param>
            /// <param name="dbFieldName">Name to be used when selecting members on Sql databases</param>
            /// <param name="getter"></param>
            /// <param name="setter"></param>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public 
            NullableTimeSpanMemberInfo(string memberName, string dbFieldName, Func<TData, DateTime?> getter, Action<TData, DateTime?> setter)
                : base(memberName, dbFieldName, getter, setter, NullableTimeSpanMapper.Default)
            { }

            internal sealed override EntityKey AddKey(EntityKey key, TData data) => throw CannotBeKey();

            internal sealed override TimeSpan? FromObject(object value) => value == null
                ? default(TimeSpan?)
                : (TimeSpan)Convert.ChangeType(value, typeof(TimeSpan), InvariantCulture);

            internal sealed override bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
            {
                if (!Parser.TryParse(expression, out value)) return false;
                value = value.Value;
                return true;
            }

            internal sealed override Exception ValidateCore(DateTime? value) => DateTimeMemberInfo.ValidateInternal(value, this);
        }

        #endregion
    }
}
