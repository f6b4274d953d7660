/*
 * Wraps the shared LongEnumMapper for TEnum so a null field reads as a null enum member, not as
 * the enum's zero value.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableLongEnumMapper<TEnum> : NullableMapperProxyBase<long?, TEnum>
		where TEnum : struct, Enum
	{
		private NullableLongEnumMapper()
			: base(LongEnumMapper<TEnum>.Default)
		{
		}

		internal static NullableLongEnumMapper<TEnum> Default { get; } = new NullableLongEnumMapper<TEnum>();
	}
}
