/*
 * Nullable-member wrapper around a StringBoolMapper, built from either the default code lists or
 * caller-supplied ones. It reports the true and false strings that the wrapped mapper writes.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System.Collections.Generic;

	using Jaltalia.PersistenceFramework;

	internal sealed class NullableStringBoolMapper : NullableMapperProxyBase<string, bool>, IBooleanInfo
	{
		private NullableStringBoolMapper() : base(StringBoolMapper.Default)
		{
		}

		internal NullableStringBoolMapper(IEnumerable<string> falseValues, IEnumerable<string> trueValues)
			: base(new StringBoolMapper(falseValues, trueValues))
		{
		}

		internal static NullableStringBoolMapper Default { get; } = new NullableStringBoolMapper();

		#region " IBooleanInfo Members "

		/// <summary>
		/// Both constructors pass a StringBoolMapper, so this cast succeeds.
		/// </summary>
		object IBooleanInfo.TrueValue => ((IBooleanInfo) this.RealMapper).TrueValue;

		object IBooleanInfo.FalseValue => ((IBooleanInfo) this.RealMapper).FalseValue;

		#endregion
	}
}
