using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.Utilities;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Defines the tools for generating a SQL command string in a decorator. This can be wrapped to influence the final result.
    /// </summary>
    [DebuggerDisplay("{EndOfSqlCommand}")]
    internal sealed class DasSqlCommandBuilder 
        : ISqlCommandBuilder
    {
        #region Fields
        /// <summary>
        /// Shared by all instances; the row parameter is the same object for every command built.
        /// </summary>
        private static readonly ParameterExpression inMemoryProjectionRowParameter = Expression.Parameter(typeof (IDatabaseResultRow), "row");

        private readonly INameAndEnumMangler mangler;
        private readonly StringBuilder stringBuilder = new StringBuilder();
        private readonly List<CommandParameter> sqlParameters = new List<CommandParameter>();
        private Expression inMemoryProjectionBody;
        #endregion

        internal DasSqlCommandBuilder(INameAndEnumMangler mangler)
        {
            this.mangler = mangler;
        }

        /// <summary>
        /// The last 100 characters of the SQL command text, for debugging.
        /// </summary>
        internal string EndOfSqlCommand => GetCommandText().Right(100);

        /// <summary>
        /// A special iteration of <see cref="ISqlCommandBuilder"/>.
        /// </summary>
        /// <remarks>
        /// As we're using OpenEdge this makes no sense whatsoever but the base class insists on having it.  Was
        /// thinking on ways around it and the easiest seems to be to create a blank parameter.  This may have
        /// implications elsewhere but that's the way it is for now...
        /// </remarks>
        public ParameterExpression InMemoryProjectionRowParameter => inMemoryProjectionRowParameter;

        /// <summary>
        /// Creates a <see cref="CommandParameter"/> for the given <see cref="object"/> value and stores it.
        /// </summary>
        /// <param name="value">The value for which a parameter should be created.</param>
        /// <returns>The <see cref="CommandParameter"/> for the given <paramref name="value"/>.</returns>
        public CommandParameter CreateParameter(object value)
        {
            // Null values are rejected, so null comparisons must be generated as SQL rather than
            // passed as parameters.
            Check.Argument(value, nameof(value));

            var valueType = value.GetType();
            // Bools are sent as 0 or 1 as Int64 values.
            if (LinqQueryHelper.IsBoolType(valueType))
            {
                // Some databases interpret Boolean false value (0) to be the same as the NULL value, and true as anything > 0.
                // LINQ to SQL explicitly casts true to 1. 
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            else if (LinqQueryHelper.IsEnumType(valueType))
            {
                // Enums can have a custom NameAttribute which needs to be applied if an enum is used within a query.
                value =  mangler.MangleEnum(valueType, value);
            }
            else if(valueType == typeof(char) || valueType== typeof(char?))
            {
                // Some databases drivers do not support sending char values.
                value = value.ToString();
            }

            // Parameters are numbered from 1 in creation order (":1", ":2", …), so every parameter
            // must be created through this builder for the numbers to stay unique.
            var parameter = new CommandParameter(":" + (sqlParameters.Count + 1).ToString(), value);
            sqlParameters.Add(parameter);

            return parameter;
        }

        /// <summary>
        /// Creates a <see cref="CommandParameter"/> for the given <paramref name="expression"/>'s value and stores it.
        /// </summary>
        /// <param name="expression">The <see cref="ConstantExpression"/> for whose value a <see cref="CommandParameter"/> should be created.</param>
        /// <returns>The <see cref="CommandParameter"/> for the given <paramref name="expression"/>'s value.</returns>
        public CommandParameter GetOrCreateParameter(ConstantExpression expression)
        {
            // Null constants are rejected here, just as they are in CreateParameter.
            Check.Argument(expression?.Value,"expression?.Value");

            return CreateParameter(expression.Value);
        }

        /// <summary>
        /// Appends a specific string to the SQL command text.
        /// </summary>
        /// <param name="stringToAppend">The <see cref="string"/> to be append.</param>
        public void Append(string stringToAppend)
        {
            stringBuilder.Append(stringToAppend);
        }

        /// <summary>
        /// Appends each item in the enumerable to the command text, join it with the <paramref name="separator"/> text.
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerable.</typeparam>
        /// <param name="separator">The text used to separate items in the enumerable.</param>
        /// <param name="values">The values that should be appended to the command text, separated by the <paramref name="separator"/> text.</param>
        /// <param name="appender">An action that is called for each item in <paramref name="values" />, to append it to the command text.</param>
        public void AppendSeparated<T>(string separator, IEnumerable<T> values, Action<ISqlCommandBuilder, T> appender)
        {
            Check.Argument(separator, nameof(separator));
            Check.Argument(values, nameof(values));
            Check.Argument(appender, nameof(appender));

            // The separator is written only between items, so an empty sequence appends nothing.
            var isElementOfList = true;
            foreach (var value in values)
            {
                if (!isElementOfList)
                    stringBuilder.Append(separator);

                isElementOfList = false;
                appender(this, value);
            }
        }

        /// <summary>
        /// Appends a database identifier to the SQL command text that is returned by <see cref="ISqlCommandBuilder.GetCommandText"/>.
        /// </summary>
        /// <param name="identifier">The identifier to append.</param>
        /// <remarks>
        /// The identifier will be altered so that it conforms to the rules for regular identifiers. In the default implementation, invalid characters
        /// are replaced by underscores. Every overriding method should take care of such processing, too. To avoid automatic replacement, use the
        /// <see cref="ISqlCommandBuilder.Append"/> method instead.
        /// </remarks>
        public void AppendIdentifier( string identifier )
        {
            Check.Argument( identifier, nameof( identifier ) );

            // Identifiers are always double-quoted; each dotted part is quoted separately, for
            // example "db.tbl" becomes "db"."tbl".
            stringBuilder.Append( '"' );

            if ( identifier.Contains('.', StringComparison.Ordinal) )
            {
                // Can't handle names with databases or user names in them so break them up.  Not ideal.
                stringBuilder.Append ( identifier.Replace ( ".","\".\"" ) );
            }
            else
            {
                // Only undotted identifiers pass through the mangler; dotted names are quoted
                // without mangling.
                stringBuilder.Append ( mangler.MangleIdentifier ( identifier ) );
            }

            stringBuilder.Append( '"' );
        }

        /// <summary>
        /// Appends a string value as a literal to the SQL command text that is returned by <see cref="ISqlCommandBuilder.GetCommandText" />.
        /// </summary>
        /// <param name="value">The value to append.</param>
        /// <remarks>
        /// The value will be escaped as appropriate for a string literal by the database system. Any escaping method used should guarantee that
        /// a SQL string literal containing arbitrary Unicode data can be generated for each given <see cref="string" />. Avoid using this
        /// method to write string literals; in general, it's a better idea to use a parameter via <see cref="ISqlCommandBuilder.CreateParameter" />.
        /// </remarks>
        public void AppendStringLiteral( string value )
        {
            Check.Argument ( value,nameof(value) );

            stringBuilder.Append ( '\'' );
            // Single quotes are doubled, so "O'Neil" becomes 'O''Neil'.
            stringBuilder.Append ( value.Replace ( "'","''" ) );
            stringBuilder.Append ( '\'' );
        }

        /// <summary>
        /// Appends a <see cref="string"/> to this builder, formatting it as required by using Invariant Culture rules.
        /// </summary>
        /// <param name="stringToAppend">The <see cref="string"/> template for the string to be appended.</param>
        /// <param name="parameters">An object that supplies format information to be inserted into <paramref name="stringToAppend"/>.</param>
        public void AppendFormat(string stringToAppend, params object[] parameters)
        {
            Check.Argument(stringToAppend, nameof(stringToAppend));

            // Invariant culture keeps numbers and dates independent of the current thread's
            // culture.
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, stringToAppend, parameters);
        }

        /// <summary>
        /// Creates a parameter for the given <paramref name="value"/> and appends it ot the SQL command text.
        /// </summary>
        /// <param name="value">The value for which a parameter should be appended.</param>
        /// <returns>A <see cref="CommandParameter"/> for the parameter added to the SQL command text.</returns>
        public CommandParameter AppendParameter(object value)
        {
            var sqlParameter = CreateParameter(value);
            // The parameter's name, such as ":3", is written into the SQL text at the current
            // position.
            stringBuilder.Append(sqlParameter.Name);
            return sqlParameter;
        }

        public void SetInMemoryProjectionBody(Expression body)
        {
            inMemoryProjectionBody = body;
        }

        public Expression GetInMemoryProjectionBody()
        {
            return inMemoryProjectionBody;
        }

        /// <summary>
        /// Gets the command text that has been accumulated in this instance.
        /// </summary>
        /// <returns>The command text.</returns>
        public string GetCommandText()
        {
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the command parameters that have been accumulated in this instance.
        /// </summary>
        /// <returns>The command parameters.</returns>
        public CommandParameter[] GetCommandParameters()
        {
            return sqlParameters.ToArray();
        }

        /// <summary>
        /// Returns an <see cref="SqlCommandData"/> instance that aggregates all the SQL generated using this <see cref="DasSqlCommandBuilder"/>.
        /// No further modifications must be made to this <see cref="DasSqlCommandBuilder"/> object after this method has been called.
        /// </summary>
        /// <returns>
        /// A <see cref="SqlCommandData"/> object representing the SQL built in this <see cref="DasSqlCommandBuilder"/>.
        /// </returns>
        public SqlCommandData GetCommand()
        {
            // Empty SQL text means nothing was generated, so building a command from it fails.
            var sqlText = GetCommandText();
            if (sqlText.IsNullOrEmpty())
                throw ExceptionBuilder.InvalidOperation ( LinqErrors.NoSqlCommandText );

            // A query command needs a projection body; without one it throws, unlike
            // GetDmlCommand, which needs none.
            var projectionBody = GetInMemoryProjectionBody();
            if (projectionBody != null)
                return new SqlCommandData(sqlText, GetCommandParameters(), InMemoryProjectionRowParameter, projectionBody);

            throw ExceptionBuilder.InvalidOperation ( LinqErrors.NoProjection );
        }

        /// <summary>
        /// Commands that return no rows skip the projection check and carry only text and
        /// parameters.
        /// </summary>
        internal DmlCommandData GetDmlCommand()
        {
            var sqlText = GetCommandText();
            if (sqlText.IsNullOrEmpty())
                throw ExceptionBuilder.InvalidOperation ( LinqErrors.NoSqlCommandText );

            return new DmlCommandData(sqlText, GetCommandParameters());
        }
    }
}
