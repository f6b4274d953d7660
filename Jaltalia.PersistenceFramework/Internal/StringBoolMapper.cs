/*
 * Maps booleans to text codes that are matched without regard to case. Several strings may read as
 * false or true, but writing uses the first non-blank code of each list. Blank strings are skipped
 * when the table is built and read as false. IBooleanInfo reports the written strings.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Jaltalia.Mapping.Internal;

	internal sealed class StringBoolMapper : DictionaryDataMapper<string, bool>, IDataMapper<string, bool>, IBooleanInfo
	{
		private StringBoolMapper()
			: this(defaultFalseValues, defaultTrueValues)
		{
		}

		internal StringBoolMapper(IEnumerable<string> falseValues, IEnumerable<string> trueValues)
			: base(fieldComparer, fieldComparer)
		{
			// Blank entries are skipped, and First throws if a list has no non-blank entry. With
			// the defaults, false writes "N" and true writes "J".
			this.falseValue = falseValues.First(value => !value.IsNullOrWhiteSpace());
			this.trueValue = trueValues.First(value => !value.IsNullOrWhiteSpace());
			foreach (var value in falseValues.Where(value => !value.IsNullOrWhiteSpace())) { this.AddMapping(value, false); }
			foreach (var value in trueValues.Where(value => !value.IsNullOrWhiteSpace())) { this.AddMapping(value, true); }
		}

		#region " IDataMapper<string, bool> Members "

		string IDataMapper<string, bool>.Null => null;

		string IDataMapper<string, bool>.ToField(bool member, bool throwExceptionOnError)
		{
			if (!member) { return this.falseValue; }
			return this.trueValue;
		}

		bool IDataMapper<string, bool>.ToMember(string field)
		{
			// Blank input short-circuits to false. Any other input is looked up with the
			// OrdinalIgnoreCase comparer passed to the base, so "true" and "TRUE" both read as
			// true.
			return !field.IsNullOrWhiteSpace() && this.ToMember(field);
		}

		#endregion

		#region " IDataMapper<string, bool> Members "

		IComparer<string> IDataMapper<string, bool>.FieldComparer => fieldComparer;

		IComparer<bool> IDataMapper<string, bool>.MemberComparer => Comparer<bool>.Default;

		bool IDataMapper<string, bool>.IsMemberNullable => this.IsMemberNullable;

		bool IDataMapper<string, bool>.EqualsField(string first, string second, bool ignoreCase)
		{
			return this.EqualsField(first, second, ignoreCase);
		}

		bool IDataMapper<string, bool>.IsValidField(string field)
		{
			return this.IsValidField(field);
		}

		bool IDataMapper<string, bool>.IsValidMember(bool member)
		{
			return this.IsValidMember(member);
		}

		#endregion

		#region " IBooleanInfo Members "

		object IBooleanInfo.TrueValue => this.trueValue;

		object IBooleanInfo.FalseValue => this.falseValue;

		#endregion

		/// <summary>
		/// These lists and fieldComparer must stay above Default. Static initializers run in text
		/// order, and Default's constructor reads all three.
		/// </summary>
		private static readonly IEnumerable<string> defaultFalseValues = new[] { "N", "F", "FALSE" };
		private static readonly IEnumerable<string> defaultTrueValues = new[] { "J", "Y", "T", "TRUE" };
		private static readonly StringComparer fieldComparer = StringComparer.OrdinalIgnoreCase;

		internal static StringBoolMapper Default { get; } = new StringBoolMapper();
		private readonly string trueValue;
		private readonly string falseValue;
	}
}
