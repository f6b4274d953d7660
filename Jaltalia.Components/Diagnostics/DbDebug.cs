/*
 * Formats database activity as single-line debug text by appending labelled segments to a
 * StringBuilder: command text, parameter lists, a result, or the key columns of a pending update.
 * The StringBuilder extensions append to the caller's builder and can be chained, while
 * ParametersToString and UpdateObjectToString fill a builder of their own and return its text.
 * Null and DBNull print as a marker, and string values appear in double quotes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Diagnostics
{
    public static class DbDebug
    {
        private const string CommandString = " - Command: ";
        private const string NullString = "<null>";
        private const string NoParametersString = " - <no Params>";
        private const string ParametersString = " - Params: ";
        private const string ResultString = " - Result: ";
        /// <summary>
        /// DbType values whose parameter values WriteParameters quotes and trims of spaces; values
        /// of any other DbType print through ToString without quotes.
        /// </summary>
        private static readonly ReadOnlyCollection<DbType> StringTypes = new ReadOnlyCollection<DbType>(new[] { DbType.AnsiString, DbType.AnsiStringFixedLength, DbType.String, DbType.StringFixedLength, DbType.Xml });

        public static void WriteCommandText(this StringBuilder builder, string commandText)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (commandText == null)
            {
                throw new ArgumentNullException(nameof(commandText));
            }

            // Only the exact Environment.NewLine sequence becomes a space, so multi-line SQL lands
            // on one line; other line break characters stay as they are.
            builder.Append(CommandString).Append(commandText.Replace(Environment.NewLine, " ", StringComparison.Ordinal));
        }

        public static void WriteParameters(this StringBuilder builder, DbParameterCollection parameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.Count <= 0)
            {
                builder.Append(NoParametersString);
                return;
            }

            builder.Append(ParametersString);

            // Writes name = value pairs separated by ", ", e.g. @id as Int32 5 and @name as String
            // "Ann  " give " - Params: @id = 5, @name = "Ann"".
            for (int i = 0; i < parameters.Count; i++)
            {
                DbParameter parameter = parameters[i];
                builder.Append(parameter.ParameterName).Append(" = ");

                if (parameter.Value == null || parameter.Value is DBNull)
                {
                    builder.Append(NullString);
                }
                else if (StringTypes.Contains(parameter.DbType))
                {
                    // Only spaces are trimmed from both ends, so padding in fixed-length values
                    // does not show; tabs and line breaks are kept. The ?. leaves nothing between
                    // the quotes when ToString returns null.
                    builder.Append('"').Append(parameter.Value.ToString()?.Trim(' ')).Append('"');
                }
                else
                {
                    builder.Append(parameter.Value.ToString());
                }

                if (i < parameters.Count - 1)
                {
                    builder.Append(", ");
                }
            }
        }

        public static string ParametersToString(this DbParameterCollection parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Reserves about 25 characters per parameter; the builder grows past that as needed.
            var stringBuilder = new StringBuilder(parameters.Count * 25);
            WriteParameters(stringBuilder, parameters);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes "database.schema.table: " followed by "Column = value" for each column flagged
        /// UseInWhereClause, joined by "; ", e.g. "Db.dbo.Orders: Id = 7". A null databaseName
        /// appends nothing. Values come from GetParameterValue with forWhereClause set and print
        /// through WriteParameter, so strings are quoted but not trimmed.
        /// </summary>
        public static string UpdateObjectToString(this string databaseName, UpdateTable updateTable, UpdateObject updateObject)
        {
            if (updateTable == null)
            {
                throw new ArgumentNullException(nameof(updateTable));
            }

            if (updateObject == null)
            {
                throw new ArgumentNullException(nameof(updateObject));
            }

            var stringBuilder = new StringBuilder(updateObject.ColumnCount * 25);
            stringBuilder.Append(databaseName).Append('.').Append(updateTable.SchemaName).Append('.');
            stringBuilder.Append(updateTable.TableName).Append(": ");

            IEnumerable<UpdateColumn> whereClauseColumns = updateObject.Columns.Where(updateColumn => updateColumn.UseInWhereClause);
            // isFirst puts the "; " separator between columns only, never before the first.
            bool isFirst = true;
            foreach (UpdateColumn updateColumn in whereClauseColumns)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    stringBuilder.Append("; ");
                }

                stringBuilder.Append(updateColumn.Name).Append(" = ");
                WriteParameter(stringBuilder, updateObject.GetParameterValue(updateColumn, forWhereClause: true));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same layout as the DbParameterCollection overload, but bare values have no names, so
        /// only the values are listed.
        /// </summary>
        public static void WriteParameters(this StringBuilder builder, params object[] parameters)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // When IsNullOrEmpty holds for the array, only the no-parameters marker is written.
            if (parameters.IsNullOrEmpty())
            {
                builder.Append(NoParametersString);
                return;
            }

            builder.Append(ParametersString);

            for (int i = 0; i < parameters.Length; i++)
            {
                WriteParameter(builder, parameters[i]);
                if (i < parameters.Length - 1)
                {
                    builder.Append(", ");
                }
            }
        }

        /// <summary>
        /// Unlike the DbParameterCollection overload, quoting depends on the runtime type being
        /// string rather than on a DbType, and the text is not trimmed.
        /// </summary>
        private static void WriteParameter(StringBuilder builder, object parameter)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (parameter == null || parameter is DBNull)
            {
                builder.Append(NullString);
                return;
            }

            if (parameter is string stringValue)
            {
                builder.Append('"').Append(stringValue).Append('"');
                return;
            }

            builder.Append(parameter.ToString());
        }

        public static void WriteResult(this StringBuilder builder, object result)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // A null result appends nothing, not even the result label.
            if (result != null)
            {
                builder.Append(ResultString);
                if (result is string)
                {
                    builder.Append('"').Append(result).Append('"');
                    return;
                }

                builder.Append(result.ToString());
            }
        }
    }
}
