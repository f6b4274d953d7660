/*
 * Wraps DateMapper.Default so a null DateTime? field reads as a null member instead of reaching
 * the wrapped mapper.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableDateMapper : NullableMapperProxyBase<DateTime?, DateTime>
	{
		private NullableDateMapper() : base(DateMapper.Default)
		{
		}

		internal static NullableDateMapper Default { get; } = new NullableDateMapper();
	}
}
