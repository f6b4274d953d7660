/*
 * Wraps TimeSpanMapper.Default, which stores a TimeSpan in a DateTime? field, so the TimeSpan
 * member can be null.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableTimeSpanMapper : NullableMapperProxyBase<DateTime?, TimeSpan>
	{
		private NullableTimeSpanMapper() : base(TimeSpanMapper.Default)
		{
		}

		internal static NullableTimeSpanMapper Default { get; } = new NullableTimeSpanMapper();
	}
}
