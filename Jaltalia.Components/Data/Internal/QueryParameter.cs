/*
 * Holds one where-clause of a QueryBuilder together with its values and the format and boolean
 * settings used when QueryBuilder.Parameters maps each value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Data.Internal
{
	internal sealed class QueryParameter
	{
		/// <summary>
		/// Passing null leaves parameter null, so QueryBuilder.Parameters adds no values for this
		/// clause.
		/// </summary>
		public QueryParameter(string clause)
			: this(clause, null)
		{
		}

		public QueryParameter(string clause, params object[] parameter)
		{
			Clause = clause;
			this.parameter = parameter;
		}

		internal readonly object[] parameter;

		/// <summary>
		///     Gets or sets the parameter format.
		/// </summary>
		/// <value>The parameter format.</value>
		public ParameterFormats ParameterFormat { get; set; }

		public string Clause { get; set; }

		public object BooleanTrueValue { get; set; }
		
		public object BooleanFalseValue { get; set; }

		public string Format { get; set; }
	}
}
