/*
 * Maps a time-of-day DateTime member onto a nullable DateTime field whose date part is always
 * BaseDate, which is shared with TimeSpanMapper. Both conversions keep only TimeOfDay: a member at
 * 14:30 on any day is stored as BaseDate at 14:30 and reads back the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class TimeMapper : IDataMapper<DateTime?, DateTime>
    {
        internal static TimeMapper Default { get; } = new TimeMapper();

        internal static DateTime BaseDate => TimeSpanMapper.BaseDate;

        private TimeMapper()
        {
        }

        IComparer<DateTime?> IDataMapper<DateTime?, DateTime>.FieldComparer
        {
            get { return Comparer<DateTime?>.Default; }
        }

        IComparer<DateTime> IDataMapper<DateTime?, DateTime>.MemberComparer
        {
            get { return Comparer<DateTime>.Default; }
        }

        bool IDataMapper<DateTime?, DateTime>.IsMemberNullable
        {
            get { return false; }
        }

        DateTime? IDataMapper<DateTime?, DateTime>.Null
        {
            get
            {
                return null;
            }
        }

        EntityKey IDataMapper<DateTime?, DateTime>.AddKey(EntityKey key, DateTime? field)
        {
            // Time members cannot be key parts.
            throw ExceptionBuilder.InvalidOperation();
        }

        bool IDataMapper<DateTime?, DateTime>.EqualsField(DateTime? first, DateTime? second, bool ignoreCase)
        {
            return first == second;
        }

        bool IDataMapper<DateTime?, DateTime>.IsValidField(DateTime? field)
        {
            // Null fails, so ReadStringContent and IFieldInfo.Parse reject a parsed null.
            return field.HasValue;
        }

        bool IDataMapper<DateTime?, DateTime>.IsValidMember(DateTime member)
        {
            return true;
        }

        DateTime? IDataMapper<DateTime?, DateTime>.ToField(DateTime member, bool throwExceptionOnError)
        {
            return BaseDate + member.TimeOfDay;
        }

        DateTime IDataMapper<DateTime?, DateTime>.ToMember(DateTime? field)
        {
            // A null field reads as BaseDate at midnight.
            return BaseDate + field.GetValueOrDefault().TimeOfDay;
        }
    }
}
