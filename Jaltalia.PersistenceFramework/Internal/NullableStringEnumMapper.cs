/*
 * Wraps the shared StringEnumMapper for TEnum so a null string field and a null enum member map to
 * each other.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableStringEnumMapper<TEnum> : NullableMapperProxyBase<string, TEnum>
		where TEnum : struct, Enum
	{
		private NullableStringEnumMapper()
			: base(StringEnumMapper<TEnum>.Default)
		{
		}

		internal static NullableStringEnumMapper<TEnum> Default { get; } = new NullableStringEnumMapper<TEnum>();
	}
}
