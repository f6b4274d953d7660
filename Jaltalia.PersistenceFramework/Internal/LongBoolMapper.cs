/*
 * Maps booleans to integer codes. Several long values may read as false or true, but writing
 * always uses the first code of each list. Default treats 0 as false and 1 or -1 as true, and
 * writes 0 and 1. The nullable interface adds a null field that reads as false, and IBooleanInfo
 * reports the written codes.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System.Collections.Generic;
	using System.Linq;

	using Jaltalia.Mapping;

	internal sealed class LongBoolMapper : DictionaryDataMapper<long, bool>, IDataMapper<long?, bool>, IBooleanInfo
	{
		private LongBoolMapper()
			: this(DefaultFalseValues, DefaultTrueValues)
		{
		}

		internal LongBoolMapper(IEnumerable<long> falseValues, IEnumerable<long> trueValues)
		{
			// The first code of each list is the one written back. First throws if a list is
			// empty.
			this.falseValue = falseValues.First();
			this.trueValue = trueValues.First();
			foreach (var value in falseValues) { this.AddMapping(value, false); }
			foreach (var value in trueValues) { this.AddMapping(value, true); }
		}

		#region " IDataMapper<long?, bool> Members "

		IComparer<long?> IDataMapper<long?, bool>.FieldComparer => Comparer<long?>.Default;

		IComparer<bool> IDataMapper<long?, bool>.MemberComparer => Comparer<bool>.Default;

		long? IDataMapper<long?, bool>.Null => null;

		/// <summary>
		/// With the defaults, true is always written as 1, never as -1.
		/// </summary>
		long? IDataMapper<long?, bool>.ToField(bool member, bool throwExceptionOnError) => member ? this.trueValue : this.falseValue;

		bool IDataMapper<long?, bool>.ToMember(long? field)
		{
			// A null field reads as false without a table lookup.
			return field != null && this.ToMember(field.Value);
		}

		EntityKey IDataMapper<long?, bool>.AddKey(EntityKey key, long? field)
		{
			if (field == null) { return null; }
			return this.AddKey(key, field.Value);
		}

		bool IDataMapper<long?, bool>.EqualsField(long? first, long? second, bool ignoreCase)
		{
			return first == second;
		}

		bool IDataMapper<long?, bool>.IsMemberNullable => this.IsMemberNullable;

		bool IDataMapper<long?, bool>.IsValidField(long? field)
		{
			return field != null && this.IsValidField(field.Value);
		}

		bool IDataMapper<long?, bool>.IsValidMember(bool member)
		{
			return this.IsValidMember(member);
		}

		#endregion

		#region " IBooleanInfo Members "

		/// <summary>
		/// The codes are reported as int, not long.
		/// </summary>
		object IBooleanInfo.TrueValue => (int) this.trueValue;

		object IBooleanInfo.FalseValue => (int) this.falseValue;

		#endregion

		/// <summary>
		/// These defaults must stay above Default. Static initializers run in text order, so
		/// Default's constructor would otherwise see them as null.
		/// </summary>
		private static readonly IEnumerable<long> DefaultFalseValues = new[] { 0L };
		private static readonly IEnumerable<long> DefaultTrueValues = new[] { 1L, -1L };

		internal static LongBoolMapper Default { get; } = new LongBoolMapper();
		private readonly long trueValue;
		private readonly long falseValue;
	}
}
