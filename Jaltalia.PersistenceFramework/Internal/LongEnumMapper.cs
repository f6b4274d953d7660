/*
 * Maps an enum to integer codes taken from its EnumMemberAttribute values, building the table once
 * per enum type by reflection. The nullable interface adds null handling. A null field reads as
 * the enum's zero value, and with exceptions off, an unmapped member is written as null.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.Serialization;

	using Jaltalia.Mapping;
	using Jaltalia.Mapping.Internal;

	internal sealed class LongEnumMapper<TEnum> : DictionaryDataMapper<long, TEnum>, IDataMapper<long?, TEnum>
		where TEnum : struct, Enum
	{
		private LongEnumMapper()
		{
			Check.TypeIs<Enum>(typeof(TEnum));
			// The public static fields of an enum type are exactly its named members.
			foreach (var member in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				// Only members that carry EnumMemberAttribute get a mapping, one mapping per
				// attribute.
				foreach (var attribute in member.GetCustomAttributes<EnumMemberAttribute>(false))
				{
					// A blank or non-numeric attribute value falls back to the member's own
					// numeric value. For example, Value = "7" on a member equal to 2 stores 7,
					// while Value = "Red" stores 2.
					if (attribute.Value.IsNullOrWhiteSpace() || !long.TryParse(attribute.Value, out var number))
					{
						var value = member.GetValue(null);
						this.AddMapping(Convert.ToInt64(value, CultureInfo.InvariantCulture), (TEnum) value);
					}
					else
					{
						this.AddMapping(number, (TEnum) member.GetValue(null));
					}
				}
			}
		}

		internal static LongEnumMapper<TEnum> Default { get; } = new LongEnumMapper<TEnum>();

		#region " IDataMapper<long?, TEnum> Members "

		IComparer<long?> IDataMapper<long?, TEnum>.FieldComparer => Comparer<long?>.Default;

		IComparer<TEnum> IDataMapper<long?, TEnum>.MemberComparer => Comparer<TEnum>.Default;

		long? IDataMapper<long?, TEnum>.Null => null;

		EntityKey IDataMapper<long?, TEnum>.AddKey(EntityKey key, long? field)
		{
			if (field == null) { return null; }
			return this.AddKey(key, field.Value);
		}

		bool IDataMapper<long?, TEnum>.EqualsField(long? first, long? second, bool ignoreCase)
		{
			return first == second;
		}

		bool IDataMapper<long?, TEnum>.IsMemberNullable => this.IsMemberNullable;

		bool IDataMapper<long?, TEnum>.IsValidField(long? field)
		{
			return field != null && this.IsValidField(field.Value);
		}

		bool IDataMapper<long?, TEnum>.IsValidMember(TEnum member)
		{
			return this.IsValidMember(member);
		}

		long? IDataMapper<long?, TEnum>.ToField(TEnum member, bool throwExceptionOnError)
		{
			// When exceptions are off, invalid members are filtered out here, so the base call can
			// always be asked to throw.
			if (!throwExceptionOnError && !this.IsValidMember(member)) { return null; }
			return this.ToField(member, true);
		}

		TEnum IDataMapper<long?, TEnum>.ToMember(long? field)
		{
			return field == null ? default : this.ToMember(field.Value);
		}

		#endregion
	}
}
