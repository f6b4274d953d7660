/*
 * Pass-through mapper for nullable structs whose field and member share the type T?. Conversions
 * return the value unchanged, and every value, including null, is valid. Comparisons use the
 * default nullable comparer, which orders null first.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;

	internal sealed class NullableMapper<T> : IDataMapper<T?, T?>
		where T : struct, IComparable, IComparable<T>, IEquatable<T>
	{
		private NullableMapper()
		{
		}

		T? IDataMapper<T?, T?>.ToField(T? member, bool throwExceptionOnError) => member;

		T? IDataMapper<T?, T?>.ToMember(T? field) => field;

		#region " IDataMapper<T?, T?> Members "

		T? IDataMapper<T?, T?>.Null => null;

		IComparer<T?> IDataMapper<T?, T?>.FieldComparer => Comparer<T?>.Default;

		IComparer<T?> IDataMapper<T?, T?>.MemberComparer => Comparer<T?>.Default;

		EntityKey IDataMapper<T?, T?>.AddKey(EntityKey key, T? field)
		{
			// A null value adds nothing to the key and returns null. Otherwise the unwrapped value
			// is added.
			if (field == null) { return null; }
			return EntityKey.CreateOrAdd(key, field.Value);
		}

		bool IDataMapper<T?, T?>.EqualsField(T? first, T? second, bool ignoreCase) => Nullable.Equals(first, second);

		bool IDataMapper<T?, T?>.IsValidMember(T? member) => true;

		bool IDataMapper<T?, T?>.IsValidField(T? field) => true;

		bool IDataMapper<T?, T?>.IsMemberNullable => true;

		#endregion

		internal static NullableMapper<T> Default { get; } = new NullableMapper<T>();
	}
}
