/*
 * Nullable-member wrapper around a LongBoolMapper, built from either the shared default codes or a
 * custom list of codes. It reports the true and false codes that the wrapped mapper writes.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System.Collections.Generic;

	using Jaltalia.PersistenceFramework;

	internal sealed class NullableLongBoolMapper : NullableMapperProxyBase<long?, bool>, IBooleanInfo
	{
		private NullableLongBoolMapper()
			: base(LongBoolMapper.Default)
		{
		}

		internal static NullableLongBoolMapper Default { get; } = new NullableLongBoolMapper();

		internal NullableLongBoolMapper(IEnumerable<long> falseValues, IEnumerable<long> trueValues)
			: base(new LongBoolMapper(falseValues, trueValues))
		{
		}

		#region " IBooleanInfo Members "

		/// <summary>
		/// Both constructors pass a LongBoolMapper, so this cast succeeds.
		/// </summary>
		object IBooleanInfo.TrueValue => ((IBooleanInfo) this.RealMapper).TrueValue;

		object IBooleanInfo.FalseValue => ((IBooleanInfo) this.RealMapper).FalseValue;

		#endregion
	}
}
