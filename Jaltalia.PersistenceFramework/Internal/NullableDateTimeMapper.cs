/*
 * Wraps DateTimeMapper.Default so a DateTime? member can be null, and a null member is written as
 * a null field.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;

	internal sealed class NullableDateTimeMapper : NullableMapperProxyBase<DateTime?, DateTime>
	{
		private NullableDateTimeMapper() : base(DateTimeMapper.Default)
		{
		}

		internal static NullableDateTimeMapper Default { get; } = new NullableDateTimeMapper();
	}
}
