/*
 * Maps a TimeSpan member onto a nullable DateTime field by adding it to BaseDate, which TimeMapper
 * also uses. A span of 1 hour 30 minutes is stored as BaseDate at 01:30, and it reads back as the
 * difference from BaseDate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class TimeSpanMapper : IDataMapper<DateTime?, TimeSpan>
    {
        /// <summary>
        /// A fixed base with unspecified kind; every stored time and span value is read relative to
        /// it.
        /// </summary>
        internal static DateTime BaseDate { get; } = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

        internal static TimeSpanMapper Default { get; } = new TimeSpanMapper();

        private TimeSpanMapper()
        {
        }

        IComparer<DateTime?> IDataMapper<DateTime?, TimeSpan>.FieldComparer
        {
            get { return Comparer<DateTime?>.Default; }
        }

        IComparer<TimeSpan> IDataMapper<DateTime?, TimeSpan>.MemberComparer
        {
            get { return Comparer<TimeSpan>.Default; }
        }

        bool IDataMapper<DateTime?, TimeSpan>.IsMemberNullable
        {
            get { return false; }
        }

        DateTime? IDataMapper<DateTime?, TimeSpan>.Null
        {
            get
            {
                return null;
            }
        }

        EntityKey IDataMapper<DateTime?, TimeSpan>.AddKey(EntityKey key, DateTime? field)
        {
            throw ExceptionBuilder.InvalidOperation();
        }

        bool IDataMapper<DateTime?, TimeSpan>.EqualsField(DateTime? first, DateTime? second, bool ignoreCase)
        {
            return first == second;
        }

        bool IDataMapper<DateTime?, TimeSpan>.IsValidField(DateTime? field)
        {
            return field.HasValue;
        }

        bool IDataMapper<DateTime?, TimeSpan>.IsValidMember(TimeSpan member)
        {
            return true;
        }

        DateTime? IDataMapper<DateTime?, TimeSpan>.ToField(TimeSpan member, bool throwExceptionOnError)
        {
            // Spans of a day or more move the date: 26 hours gives the following day at 02:00 and
            // still reads back as 26 hours, and negative spans give earlier dates.
            return BaseDate + member;
        }

        TimeSpan IDataMapper<DateTime?, TimeSpan>.ToMember(DateTime? field)
        {
            if (field.HasValue)
            {
                return field.Value - BaseDate;
            }

            // A null field reads as TimeSpan.Zero.
            return TimeSpan.Zero;
        }
    }
}
