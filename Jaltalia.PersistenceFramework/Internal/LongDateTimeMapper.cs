/*
 * Stores DateTime members as Unix time counts in a nullable long, in either seconds or
 * milliseconds. The unit is chosen once per instance through two delegates. Seconds and
 * Milliseconds are the only instances, and reading always gives local time.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;

	internal sealed class LongDateTimeMapper : IDataMapper<long?, DateTime>
	{
		private LongDateTimeMapper(bool useMilliseconds)
		{
			if (useMilliseconds)
			{
				// The DateTime converts to a DateTimeOffset on the way in. A Local or Unspecified
				// value is therefore taken as local time before the count from the epoch is made.
				this.toFieldCore = date => date.ToUnixTimeMilliseconds();
				this.toMemberCore = DateTimeOffset.FromUnixTimeMilliseconds;
			}
			else
			{
				// Seconds mode drops the sub-second part. For example, a time 1,500 ms past the
				// epoch stores 1 and reads back as a whole second.
				this.toFieldCore = date => date.ToUnixTimeSeconds();
				this.toMemberCore = DateTimeOffset.FromUnixTimeSeconds;
			}
		}

		internal static LongDateTimeMapper Seconds { get; } = new LongDateTimeMapper(false);
		internal static LongDateTimeMapper Milliseconds { get; } = new LongDateTimeMapper(true);

		#region " IDataMapper<long?, DateTime> Members "

		long? IDataMapper<long?, DateTime>.Null => null;

		IComparer<DateTime> IDataMapper<long?, DateTime>.MemberComparer => Comparer<DateTime>.Default;

		IComparer<long?> IDataMapper<long?, DateTime>.FieldComparer => Comparer<long?>.Default;

		public DateTime ToMember(long? field)
		{
			// A null field is read as 0, the epoch. DateTime.ToLocalTime treats the Unspecified
			// result of .DateTime as UTC, so the UTC clock time is shifted to local time.
			return this.toMemberCore(field ?? default).DateTime.ToLocalTime();
		}

		public long? ToField(DateTime member, bool throwExceptionOnError)
		{
			return this.toFieldCore(member);
		}

		EntityKey IDataMapper<long?, DateTime>.AddKey(EntityKey key, long? field)
		{
			throw ExceptionBuilder.InvalidOperation();
		}

		bool IDataMapper<long?, DateTime>.EqualsField(long? first, long? second, bool ignoreCase)
		{
			return first == second;
		}

		bool IDataMapper<long?, DateTime>.IsMemberNullable => false;

		bool IDataMapper<long?, DateTime>.IsValidField(long? field)
		{
			return field.HasValue;
		}

		bool IDataMapper<long?, DateTime>.IsValidMember(DateTime member)
		{
			return true;
		}

		#endregion

		private readonly Func<DateTimeOffset, long> toFieldCore;
		private readonly Func<long, DateTimeOffset> toMemberCore;
	}
}
