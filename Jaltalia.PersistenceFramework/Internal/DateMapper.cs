/*
 * DateMapper is a DateTimeMapper that drops the time of day in both directions and builds keys
 * only from non-null dates.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal {
	internal sealed class DateMapper : DateTimeMapper, IDataMapper<DateTime?, DateTime> {
		private DateMapper() {
		}

		/// <summary>
		/// This hides the base Default, so DateMapper.Default yields this date-only instance, typed
		/// as DateTimeMapper.
		/// </summary>
		internal static new DateTimeMapper Default { get; } = new DateMapper();

		public sealed override DateTime? ToField(DateTime member, bool throwExceptionOnError) => base.ToField(member.Date, throwExceptionOnError);

		public override DateTime ToMember(DateTime? field) => base.ToMember(field).Date;

		/// <summary>
		/// A null field adds nothing and yields a null key.
		/// </summary>
		EntityKey IDataMapper<DateTime?, DateTime>.AddKey(EntityKey key, DateTime? field) => field.HasValue ? EntityKey.CreateOrAdd(key, field.Value) : null;
	}
}
