/*
 * Wraps TimeMapper.Default so a null DateTime? field and a null DateTime member map to each other.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableTimeMapper : NullableMapperProxyBase<DateTime?, DateTime>
	{
		private NullableTimeMapper() : base(TimeMapper.Default)
		{
		}

		internal static NullableTimeMapper Default { get; } = new NullableTimeMapper();
	}
}
