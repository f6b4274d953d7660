/*
 * Supplies the base SQL Server class with fixed sequence settings through its constructor: a
 * schema name, a query that returns that schema as its one row, a query listing the sequence
 * names, and a batch that gets a named sequence's next value.
 */
using System.Data.SqlClient;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Represents a <see cref="SqlServerBase"/> for executing Filius functions.
    /// </summary>
    public abstract class FiliusSqlServerBase : SqlServerBase
    {
        private const string SequenceSchemaName = "Utility";
        private const string GetSequenceSchemaNamesSql = "select 'Utility' as name";
        /// <summary>
        /// Reads the names with a nolock hint, sorted by name.
        /// </summary>
        private const string GetSequenceNamesSql =
            "select SequenceName from Utility.Sequences with (nolock) order by SequenceName";
        /// <summary>
        /// Calls the stored procedure with the :SEQUENCE_NAME placeholder and selects its output,
        /// an 18-digit numeric, as a one-row result.
        /// </summary>
        private const string GetSequenceValueSql =
            @"declare @sequenceValue numeric(18,0);
        set @sequenceValue = null
        exec Utility.GetNextSequenceValue :SEQUENCE_NAME, @SequenceValue output;
        select @sequenceValue";

        /// <summary>
        /// Initializes a new instance of the <see cref="FiliusSqlServerBase"/> class.
        /// </summary>
        protected FiliusSqlServerBase()
            : base(FiliusSqlServerBase.SequenceSchemaName, FiliusSqlServerBase.GetSequenceSchemaNamesSql, FiliusSqlServerBase.GetSequenceNamesSql, FiliusSqlServerBase.GetSequenceValueSql)
        {
        }
    }
}
