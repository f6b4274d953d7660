/*
 * Adapts statement text for Oracle. A statement with no tables gets a FROM over the one-row DUAL
 * table, and the TOP clause is never emitted.
 */
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal sealed class OraSqlStatementTextGenerator : DasSqlStatementTextGeneratorBase
    {
        internal OraSqlStatementTextGenerator(ISqlGenerationStage stage)
            : base(stage)
        {
        }

        protected sealed override void BuildFromPart(SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
        {
            base.BuildFromPart(sqlStatement, commandBuilder);

            // With zero tables the statement would have no FROM, which Oracle requires.
            if (sqlStatement.SqlTables.Count == 0)
            {
                commandBuilder.Append(" FROM \"SYS\".\"DUAL\"");
            }
        }

        // Oracle does not support TOP or OFFSET.  We handle TOP separately.
        protected sealed override void BuildTopPart(SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
        {
            if (sqlStatement == null)
            {
                return;
            }

            // A statement still carrying a TopExpression is rejected rather than emitted, and a
            // null statement returns without error.
            if (sqlStatement.TopExpression != null)
            {
                throw ExceptionBuilder.NotSupported(LinqErrors.TopNotSupportedInOracle);
            }
        }
    }
}
