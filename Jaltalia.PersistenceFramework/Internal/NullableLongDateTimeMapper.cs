/*
 * Nullable-member wrappers over the two Unix-time mappers, with one shared instance each for
 * seconds and milliseconds. A null member stores a null field instead of the epoch.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableLongDateTimeMapper : NullableMapperProxyBase<long?, DateTime>
	{
		private NullableLongDateTimeMapper(LongDateTimeMapper realMapper)
			: base(realMapper)
		{
		}

		internal static NullableLongDateTimeMapper Seconds { get; } = new NullableLongDateTimeMapper(LongDateTimeMapper.Seconds);

		internal static NullableLongDateTimeMapper Milliseconds { get; } = new NullableLongDateTimeMapper(LongDateTimeMapper.Milliseconds);
	}
}
