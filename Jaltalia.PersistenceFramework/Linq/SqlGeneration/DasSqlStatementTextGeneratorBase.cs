/*
 * Builds DELETE statements for a single table. When the table's mapping declares a deleted-flag
 * column, no row is physically removed; an UPDATE sets that column to its deleted literal under
 * the same WHERE clause. Both paths first check that the statement is a plain single-table filter.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal abstract class DasSqlStatementTextGeneratorBase : SqlStatementTextGenerator
    {
        internal DasSqlStatementTextGeneratorBase(ISqlGenerationStage stage)
            : base(stage)
        { }

        internal void BuildDelete(SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
        {
            EnsureValidDmlStatement(sqlStatement);

            var sqlTable = sqlStatement.SqlTables[0];
            // sqlTable may be null after the null-conditional, and then the physical DELETE path
            // is taken.
            if (sqlTable?.TableInfo is DasResolvedSimpleTableInfo tableInfo && tableInfo.Helper.DeletedColumnInfo != null)
            {
                BuildPseudoDelete(sqlStatement, sqlTable, tableInfo, commandBuilder);
            }
            else
            {
                BuildDeleteCore(sqlStatement, commandBuilder);
                BuildFromPart(sqlStatement, commandBuilder);
                BuildWherePart(sqlStatement, commandBuilder);
            }
        }

        /// <summary>
        /// Produces UPDATE, the table text rendered as the first table, SET "alias"."column" =
        /// literal, then the WHERE part.
        /// </summary>
        internal virtual void BuildPseudoDelete(SqlStatement sqlStatement, SqlTable sqlTable, DasResolvedSimpleTableInfo tableInfo, ISqlCommandBuilder commandBuilder)
        {
            commandBuilder.Append("UPDATE ");
            Stage.GenerateTextForFromTable(commandBuilder, sqlTable, true);
            commandBuilder.AppendFormat(" SET \"{0}\".\"{1}\" = {2} ",
                tableInfo.TableAlias, tableInfo.Helper.DeletedColumnInfo.ColumnName, tableInfo.Helper.DeletedColumnInfo.IsDeletedLiteral);
            BuildWherePart(sqlStatement, commandBuilder);
        }

        internal virtual void BuildDeleteCore(SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
        {
            commandBuilder.Append("DELETE");
        }

        /// <summary>
        /// Throws unless there is exactly one table and no DISTINCT, ordering, TOP, row-number
        /// selector or GROUP BY; neither delete path writes any of these.
        /// </summary>
        private static void EnsureValidDmlStatement(SqlStatement sqlStatement)
        {
            Check.Argument(sqlStatement, nameof(sqlStatement));

            if (sqlStatement.SqlTables.Count != 1)
            {
                throw ExceptionBuilder.InvalidFrameworkUsage(LinqErrors.DmlShouldContainSingleTable, sqlStatement.ToString());
            }

            if (sqlStatement.IsDistinctQuery ||
                sqlStatement.Orderings.Count > 0 ||
                sqlStatement.TopExpression != null ||
                sqlStatement.RowNumberSelector != null ||
                sqlStatement.GroupByExpression != null)
            {
                throw ExceptionBuilder.InvalidFrameworkUsage(LinqErrors.DmlNoOrderingGroupingDistinctTopSkip, sqlStatement.ToString());
            }
        }
    }
}
