/*
 * Exposes SimpleStringEnumMapper through the IDataMapper interface for string fields. Validation,
 * equality and conversion are forwarded to the base class. This class adds only key building, the
 * null field value and the comparers.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;

    using Jaltalia.Mapping.Internal;

    public sealed class StringEnumMapper<TEnum> : SimpleStringEnumMapper<TEnum>, IDataMapper<string, TEnum>
		where TEnum : struct, Enum
	{
		#region " IDataMapper<string, TEnum> Members "

		string IDataMapper<string, TEnum>.Null => null;

		IComparer<string> IDataMapper<string, TEnum>.FieldComparer => FieldComparer;

		IComparer<TEnum> IDataMapper<string, TEnum>.MemberComparer => Comparer<TEnum>.Default;

		/// <summary>
		/// An invalid string yields null instead of a key. A valid string is converted to its enum
		/// member, and that member goes into the key.
		/// </summary>
		public EntityKey AddKey(EntityKey key, string field)
		{
			if (!this.IsValidField(field)) { return null; }
			return EntityKey.CreateOrAdd(key, this.ToMember(field));
		}

		internal static StringEnumMapper<TEnum> Default { get; } = new StringEnumMapper<TEnum>();

		bool IDataMapper<string, TEnum>.IsMemberNullable => this.IsMemberNullable;

		bool IDataMapper<string, TEnum>.EqualsField(string first, string second, bool ignoreCase)
		{
			return this.EqualsField(first, second, ignoreCase);
		}

		bool IDataMapper<string, TEnum>.IsValidField(string field)
		{
			return this.IsValidField(field);
		}

		bool IDataMapper<string, TEnum>.IsValidMember(TEnum member)
		{
			return this.IsValidMember(member);
		}

		string IDataMapper<string, TEnum>.ToField(TEnum member, bool throwExceptionOnError)
		{
			return this.ToField(member, throwExceptionOnError);
		}

		TEnum IDataMapper<string, TEnum>.ToMember(string field)
		{
			return this.ToMember(field);
		}

		#endregion
	}
}
