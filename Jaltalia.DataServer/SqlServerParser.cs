using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Represents a <see cref="SqlParserBase"/> that supports parsing SQL Server queries and stored procedures, and
    /// then executing their execution plans.
    /// </summary>
    public sealed class SqlServerParser : SqlParserBase
    {
        /// <summary>
        /// Gets the error message to display when multiple rows are returned from a 'single record' statement.
        /// </summary>
        /// <returns>
        /// The error message to display when multiple rows are returned from a 'single record' statement.
        /// </returns>
        protected override string TooManyRecordsFound => ServerErrors.TooManyRecordsFoundSqlServer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerParser"/> class.
        /// </summary>
        public SqlServerParser() : base('@', true, "[", "]", "if (@@rowcount = 0)", string.Empty)
        {
        }

        /// <summary>
        /// Sets the value of the parameter.
        /// </summary>
        /// <param name="parameter">The parameter for which to set the value.</param>
        /// <param name="value">The value for which to set the parameter.</param>
        /// <param name="metaTable">The table meta data.</param>
        /// <param name="columnName">The name of the column for the parameter.</param>
        protected override void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName)
        {
            if (value == null)
            {
                // A null value carries no .NET type, so the SQL type is taken from the column
                // metadata instead; a DBNull value alone would leave the parameter's type unset.
                SqlParameter parameterSql = JaltaliaAssert.Is<SqlParameter>(parameter, "parameter");
                parameterSql.IsNullable = true;
                parameterSql.Value = DBNull.Value;
                parameterSql.SqlDbType = SqlServerParser.GetSqlType(metaTable[columnName]);
                return;
            }

            // DateTime values also take their type from the column, so a legacy datetime column
            // gets DateTime rather than the DateTime2 that the two-argument overload would assign.
            if (value is DateTime)
            {
                SqlParameter parameterSql = JaltaliaAssert.Is<SqlParameter>(parameter, "parameter");
                parameterSql.Value = value;
                parameterSql.SqlDbType = SqlServerParser.GetSqlType(metaTable[columnName]);
                return;
            }

            SetParameterValue(parameter, value);
        }

        /// <summary>
        /// A mapping of .NET types to SQL Server types.
        /// </summary>
        private static readonly Dictionary<TypeCode, SqlDbType> typeMapping = new Dictionary<TypeCode, SqlDbType>
        {
            { TypeCode.Boolean, SqlDbType.Bit },
            { TypeCode.Byte, SqlDbType.TinyInt },
            { TypeCode.DateTime, SqlDbType.DateTime2 },
            { TypeCode.Decimal, SqlDbType.Decimal },
            { TypeCode.Double, SqlDbType.Float },
            { TypeCode.Int16, SqlDbType.SmallInt },
            { TypeCode.Int32, SqlDbType.Int },
            { TypeCode.Int64, SqlDbType.BigInt },
            { TypeCode.SByte, SqlDbType.SmallInt },
            { TypeCode.Single, SqlDbType.Float },
            { TypeCode.String, SqlDbType.VarChar },
            { TypeCode.UInt16, SqlDbType.Int },
            { TypeCode.UInt32, SqlDbType.BigInt },
            { TypeCode.UInt64, SqlDbType.BigInt }
        };

        /// <summary>
        /// Gets the SQL Server's <see cref="SqlDbType"/> that maps to the <see cref="Type"/>.
        /// </summary>
        /// <param name="dataType">A <see cref="Type"/> for which to retrieve the <see cref="SqlDbType"/>.</param>
        /// <returns>The SQL Server's <see cref="SqlDbType"/> that maps to the <see cref="Type"/>.</returns>
        internal static SqlDbType GetSqlType(Type dataType)
        {
            // Byte arrays and other types with TypeCode.Object are not in the table, so they fall
            // through to the checks below.
            if (typeMapping.TryGetValue(Type.GetTypeCode(dataType), out SqlDbType dbType))
            {
                return dbType;
            }

            // Any type not matched so far, including TypeCode.Object types other than byte[], is
            // sent as VarChar.
            if (dataType == typeof(byte[]))
            {
                return SqlDbType.Image;
            }

            return SqlDbType.VarChar;
        }

        /// <summary>
        /// Determines the appropriate SQL type for the given column, mapping legacy date/time columns to
        /// <see cref="SqlDbType.DateTime"/>.
        /// </summary>
        /// <param name="column">The column to evaluate.</param>
        /// <returns>The appropriate SQL type for the given column.</returns>
        internal static SqlDbType GetSqlType(MetaColumn column)
        {
            // A DateTime column is checked against its length and scale before the type table is
            // consulted, so legacy columns never receive DateTime2.
            if (IsLegacyDateTime(column))
            {
                return SqlDbType.DateTime;
            }

            return GetSqlType(column.DataType);
        }

        internal static bool IsLegacyDateTime(MetaColumn column)
        {
            // A length of 23 with a scale of 3 is how a legacy datetime column is recognised here;
            // any other DateTime column maps to DateTime2 through the type table.
            return column.DataType == typeof(DateTime) && column.Length == 23 && column.Scale == 3;
        }

        internal sealed override void CreateSqlParameters(IList<object> sqlParameters)
        {
            new SqlParameterCreator(this, sqlParameters, false, false).Execute();
        }
        
        /// <summary>
        /// Sets the value of the parameter.
        /// </summary>
        /// <param name="parameter">The parameter for which to set the value.</param>
        /// <param name="value">The value for which to set the parameter.</param>
        protected sealed override void SetParameterValue(DbParameter parameter, object value)
        {
            SqlParameter parameterSql = JaltaliaAssert.Is<SqlParameter>(parameter, "parameter");
            if (value == null)
            {
                parameterSql.IsNullable = true;
                base.SetParameterValue(parameter, DBNull.Value);
                return;
            }

            if (value is DateTime)
            {
                // Without a column to inspect, every DateTime is sent as DateTime2; a legacy
                // datetime column needs the overload that takes the table metadata.
                parameterSql.SqlDbType = SqlDbType.DateTime2;
            }

            base.SetParameterValue(parameter, value);
        }
        
        /// <summary>
        /// Populates the parameter collection of this database command with values obtained from the data source by
        /// issuing a query with server metadata.
        /// </summary>
        /// <param name="dbCommand">A database command for which to update its parameters.</param>
        protected override void DeriveProcedureParametersCore(DbCommand dbCommand)
        {
            // This needs an open connection on a SqlCommand. Any other command type fails the cast
            // with an InvalidCastException.
            SqlCommandBuilder.DeriveParameters((SqlCommand)dbCommand);
        }

        /// <summary>
        /// Creates a clone of a particular parameter.
        /// </summary>
        /// <param name="sourceParameter">The parameter to clone.</param>
        /// <returns>A clone of the parameter.</returns>
        protected override DbParameter CloneParameter(DbParameter sourceParameter)
        {
            SqlParameter parameter = JaltaliaAssert.Is<SqlParameter>(sourceParameter, "sourceParameter");
            // Every parameter property is copied, including the current Value. A later change to
            // the clone's value therefore leaves the source parameter untouched.
            return new SqlParameter(parameter.ParameterName, parameter.SqlDbType, parameter.Size, parameter.Direction,
                parameter.IsNullable, parameter.Precision, parameter.Scale, parameter.SourceColumn,
                parameter.SourceVersion, parameter.Value);
        }
    }
}
