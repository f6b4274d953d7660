/*
 * Maps a nullable DateTime field to a non-nullable DateTime member, passing values in both
 * directions through Parser.InternalRound. One shared instance is exposed through Default, and
 * NullableDateTimeMapper wraps it for nullable members.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;

	internal class DateTimeMapper : IDataMapper<DateTime?, DateTime>
	{
		protected DateTimeMapper()
		{
		}

		#region " IDataMapper<DateTime?, DateTime> Members "

		DateTime? IDataMapper<DateTime?, DateTime>.Null => null;

		IComparer<DateTime> IDataMapper<DateTime?, DateTime>.MemberComparer => Comparer<DateTime>.Default;

		IComparer<DateTime?> IDataMapper<DateTime?, DateTime>.FieldComparer => Comparer<DateTime?>.Default;

		EntityKey IDataMapper<DateTime?, DateTime>.AddKey(EntityKey key, DateTime? field)
		{
			// A DateTime field is never added to an EntityKey; this call always throws.
			throw ExceptionBuilder.InvalidOperation();
		}

		bool IDataMapper<DateTime?, DateTime>.EqualsField(DateTime? first, DateTime? second, bool ignoreCase)
		{
			return first == second;
		}

		bool IDataMapper<DateTime?, DateTime>.IsMemberNullable => false;

		bool IDataMapper<DateTime?, DateTime>.IsValidField(DateTime? field)
		{
			// Only a null field is invalid. Every DateTime member is valid.
			return field.HasValue;
		}

		bool IDataMapper<DateTime?, DateTime>.IsValidMember(DateTime member)
		{
			return true;
		}

		public virtual DateTime? ToField(DateTime member, bool throwExceptionOnError)
		{
			return Parser.InternalRound(member);
		}

		public virtual DateTime ToMember(DateTime? field)
		{
			// When the rounded result is null, the member becomes default(DateTime), which is
			// DateTime.MinValue, because the member type cannot hold null.
			return Parser.InternalRound(field) ?? default;
		}

		#endregion

		internal static DateTimeMapper Default { get; } = new DateTimeMapper();
	}
}
