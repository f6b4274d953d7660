using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Data.Internal;

namespace Jaltalia.Data
{
	/// <summary>
	///     The type of the compare operation for the where clauses.
	/// </summary>
	public enum CompareOperation
	{
		/// <summary>
		///     And is used for the compare operation.
		/// </summary>
		And,

		/// <summary>
		///     Or is used for the compare operation.
		/// </summary>
		Or
	}

	/// <summary>
	///     Specifies the format of string literals.
	/// </summary>
	public enum LiteralFormat
	{
		/// <summary>
		///     None specifies that no literal formatting should be applied.
		/// </summary>
		None,

		/// <summary>
		///     Uppercase specifies the uppercase formatting for string literals.
		/// </summary>
		Uppercase,

		/// <summary>
		///     Lowercase specifies the lowercase formatting for string literals.
		/// </summary>
		Lowercase
	}

	/// <summary>
	///     In order to build select statements more dynamically, the class QueryBuilder was introduced.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public sealed partial class QueryBuilder
	{
		/// <summary>
		///     Gets or sets the query text.
		/// </summary>
		/// <value>The query text.</value>
		public string QueryText { get; set; }

		/// <summary>
		///     Gets or sets the sort text.
		/// </summary>
		/// <value>The sort text.</value>
		public string SortText { get; set; }

		/// <summary>
		/// Clauses are kept in the order they were added; Parameters flattens their values in that
		/// same order, so placeholder numbering follows insertion order.
		/// </summary>
		private readonly List<QueryParameter> clauses = new List<QueryParameter>();

		/// <summary>
		///     Initializes a new instance of the <see cref="QueryBuilder" /> class.
		/// </summary>
		/// <param name="queryString">The query string.</param>
		/// <param name="compareOperation">The compare operation.</param>
		public QueryBuilder(string queryString, CompareOperation compareOperation = CompareOperation.And)
		{
			// The compare operation joins the where clauses; it defaults to And when none is
			// given.
			QueryText = queryString;
			CompareOperation = compareOperation;
			// Every instance starts with lowercase formatting of the compare operation, whatever
			// the constructor arguments.
			CompareOperationFormat = LiteralFormat.Lowercase;
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="QueryBuilder" /> class.
		/// </summary>
		/// <param name="selectText">The select text.</param>
		/// <param name="sortText">The sort text.</param>
		/// <param name="compareOperation">The compare operation.</param>
		public QueryBuilder(string selectText, string sortText, CompareOperation compareOperation)
			: this(selectText, compareOperation)
		{
			// The chained constructor runs first, so QueryText, CompareOperation and the format
			// are already set when SortText is assigned.
			SortText = sortText;
		}

		/// <summary>
		///     Clears the where clauses.
		/// </summary>
		public void ClearClauses()
		{
			// Only the where clauses are cleared; QueryText, SortText and the boolean defaults
			// stay unchanged.
			clauses.Clear();
		}

		/// <summary>
		///     Gets or sets the type of the compare operation.
		/// </summary>
		/// <value>The type of the compare operation.</value>
		public CompareOperation CompareOperation { get; set; }

		/// <summary>
		///     Gets or sets the compare operation format.
		/// </summary>
		/// <value>The compare operation format.</value>
		public LiteralFormat CompareOperationFormat { get; set; }

		/// <summary>
		///     Initializes a clause in this QueryBuilder.
		/// </summary>
		/// <param name="queryParameter">The query parameter.</param>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode",
			Justification = "TBorn: stimmt nicht - siehe unten")]
		internal void AddClause(QueryParameter queryParameter)
		{
			clauses.Add(queryParameter);
		}

		/// <summary>
		///     Initializes a clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		public void AddClause(string clause)
		{
			clauses.Add(new QueryParameter(clause));
		}

		/// <summary>
		///     Initializes a clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="values">The values.</param>
		/// <exception cref="ArgumentOutOfRangeException">To avoid confusion you may not use ParameterFormats in AddClause.</exception>
		public void AddClause(string clause, params object[] values)
		{
			// A ParameterFormats value passed here would otherwise be taken as a plain query
			// value, so it is rejected and callers must use AddStringClause instead. A null values
			// array passes this check.
			if (values != null && values.Any(value => value is ParameterFormats))
			{
				throw new ArgumentOutOfRangeException("values", ComponentErrors.UseAddStringClauseForParameterFormats);
			}

			// The boolean defaults are copied when the clause is added, so changing
			// DefaultBooleanTrueValue or DefaultBooleanFalseValue later does not affect clauses
			// already added.
			clauses.Add(new QueryParameter(clause, values)
			{
				ParameterFormat = ParameterFormats.None,
				BooleanTrueValue = DefaultBooleanTrueValue,
				BooleanFalseValue = DefaultBooleanFalseValue
			});
		}

		/// <summary>
		/// Gets or sets the default boolean true value.
		/// </summary>
		/// <value>The default boolean true value.</value>
		/// <remarks>
		/// <para>Assume a value of false and you want to find it with client code like
		/// <c>queryBuilder.AddBooleanClause("Field", value)</c>.
		/// What value will be used for the query where-clause "Field {0}" depends 1) on the type of the
		/// parameter within the select statement and 2) on the server under which the client code runs (MS-SQL or Oracle)<br />
		/// 1) Some MS-SQL installations they use the declared type SQL_VARIANT instead of a declared type bool
		/// for their parameters, resulting in a false value of type false of type bool while
		/// 2) they run a Oracle process for another set of calculations, resulting a false value of type string of value "0".<br />
		/// Thus you must explicitly declare which values are going to be used for the parameter formatting.</para>
		/// </remarks>
		public object DefaultBooleanTrueValue { get; set; }

		/// <summary>
		/// Gets or sets the default boolean false value.
		/// </summary>
		/// <value>The default boolean false value.</value>
		public object DefaultBooleanFalseValue { get; set; }

		/// <summary>
		///     Initializes a formatted clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="format">The format.</param>
		/// <param name="values">The values.</param>
		public void AddFormattedClause(string clause, string format, params object[] values)
		{
			// No boolean values are set here, so a bool value in a formatted clause gets no
			// per-clause true or false replacement.
			clauses.Add(new QueryParameter(clause, values)
			{
				Format = format
			});
		}

		/// <summary>
		///     Initializes a clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="parameterFormat">The parameter format.</param>
		/// <param name="values">The values.</param>
		public void AddStringClause(string clause, ParameterFormats parameterFormat, params string[] values)
		{
			// The string values are stored as the clause parameters together with the chosen
			// format, for example LikeRightSide or Uppercase.
			clauses.Add(new QueryParameter(clause, values)
			{
				ParameterFormat = parameterFormat
			});
		}

		/// <summary>
		///     Initializes a boolean clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="booleanTrueValue">The string value to use if the value is boolean true.</param>
		/// <param name="booleanFalseValue">The string value to use if the value is boolean false.</param>
		/// <param name="value">The value</param>
		/// <remarks>
		/// <para>Data formatting of bool parameters depends 1) on the type of the
		/// parameter within the select statement and 2) on the server under which the client code runs (MS-SQL or Oracle)<br />
		/// 1) Some MS-SQL installations they use the declared type SQL_VARIANT instead of a declared type bool
		/// for their parameters, resulting in a false value of type false of type bool while
		/// 2) they run a Oracle process for another set of calculations, resulting a false value of type string of value "0".<br />
		/// Thus you must explicitly declare which values are going to be used for the parameter formatting.</para>
		/// </remarks>
		/// <seealso cref="DefaultBooleanTrueValue"/>
		/// <seealso cref="DefaultBooleanFalseValue"/>
		public void AddBooleanClause(string clause, string booleanTrueValue, string booleanFalseValue, bool value)
		{
			// These per-clause values override the builder defaults for this one clause only.
			clauses.Add(new QueryParameter(clause, value)
			{
				BooleanTrueValue = booleanTrueValue,
				BooleanFalseValue = booleanFalseValue
			});
		}

		/// <summary>
		///     Initializes a boolean clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="booleanTrueValue">The integer value to use if the value is boolean true.</param>
		/// <param name="booleanFalseValue">The integer value to use if the value is boolean false.</param>
		/// <param name="value">The value</param>
		public void AddBooleanClause(string clause, int booleanTrueValue, int booleanFalseValue, bool value)
		{
			clauses.Add(new QueryParameter(clause, value)
			{
				BooleanTrueValue = booleanTrueValue,
				BooleanFalseValue = booleanFalseValue
			});
		}

		/// <summary>
		///     Initializes a clause in this QueryBuilder.
		/// </summary>
		/// <param name="clause">The clause.</param>
		/// <param name="value">The value</param>
		public void AddBooleanClause(string clause, bool value)
		{
			// This goes through AddClause(string, params object[]), so the clause takes the
			// builder's current DefaultBooleanTrueValue and DefaultBooleanFalseValue.
			AddClause(clause, value);
		}

		/// <summary>
		///     Initializes an "in" statement. Similiar to "IN" in T-SQL.
		/// </summary>
		/// <param name="fieldName">The name of the field in the database with the values to check.</param>
		/// <param name="parameterPrefix">The parameter prefix.</param>
		/// <param name="parameterFormat">The parameter format.</param>
		/// <param name="values">The possible values.</param>
		public void AddInClause(string fieldName, string parameterPrefix, ParameterFormats parameterFormat,
			IEnumerable values)
		{
			// A null sequence is rejected here before Cast is called.
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			// The sequence is enumerated once into an array, so a lazy source is evaluated at this
			// point.
			DoAddInClause(fieldName, parameterPrefix, parameterFormat, inClause, values.Cast<object>().ToArray());
		}

		/// <summary>
		///     Initializes an "in" statement. Similiar to "IN" in T-SQL.
		/// </summary>
		/// <param name="fieldName">The name of the field in the database with the values to check.</param>
		/// <param name="parameterPrefix">The parameter prefix.</param>
		/// <param name="parameterFormat">The parameter format.</param>
		/// <param name="value">The possible value.</param>
		public void AddInClause(string fieldName, string parameterPrefix, ParameterFormats parameterFormat, string value)
		{
			// A single null value is rejected rather than producing an in-list with a null entry.
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			// A single string goes through the same in-clause path as a list with one value.
			DoAddInClause(fieldName, parameterPrefix, parameterFormat, inClause, new object[]
			{
				value
			});
		}

		/// <summary>
		///     Initializes an "in" statement. Similiar to "IN" in T-SQL.
		/// </summary>
		/// <param name="fieldName">The name of the field in the database with the values to check.</param>
		/// <param name="parameterPrefix">The parameter prefix.</param>
		/// <param name="parameterFormat">The parameter format.</param>
		/// <param name="values">The possible values.</param>
		public void AddInClause(string fieldName, string parameterPrefix, ParameterFormats parameterFormat,
			params object[] values)
		{
			// Unlike the IEnumerable overload, a null array is passed on to DoAddInClause without
			// a check here.
			DoAddInClause(fieldName, parameterPrefix, parameterFormat, inClause, values);
		}

		/// <summary>
		///     Initializes a "not in" statement. Similiar to "not in" in T-SQL.
		/// </summary>
		/// <param name="fieldName">The name of the field in the database with the values to check.</param>
		/// <param name="parameterPrefix">The parameter prefix.</param>
		/// <param name="parameterFormat">The parameter format.</param>
		/// <param name="values">The impossible values.</param>
		public void AddNotInClause(string fieldName, string parameterPrefix, ParameterFormats parameterFormat,
			IEnumerable values)
		{
			// There is no null check here; a null values argument fails inside Cast.
			DoAddInClause(fieldName, parameterPrefix, parameterFormat, notInClause, values.Cast<object>().ToArray());
		}

		/// <summary>
		///     Gets the where clause parameters.
		/// </summary>
		/// <value>The where clause parameters.</value>
		[SuppressMessage("Microsoft.Performance",
			"CA1819:PropertiesShouldNotReturnArrays")]
		public object[] Parameters
		{
			// Each call builds a new array, so changes to the returned array do not reach the
			// stored clauses.
			get { return clauses.Where(clause => clause.parameter != null).SelectMany(clause => clause.parameter.Select(value => ClauseValue(clause, value))).ToArray(); }
		}

		/// <summary>
		/// Placeholder 0 is the field name and placeholder 1 the joined parameter list, for example
		/// "Name in (...)".
		/// </summary>
		private const string inClause = "{0} in ({1})";
		private const string notInClause = "{0} not in ({1})";
	}
}
