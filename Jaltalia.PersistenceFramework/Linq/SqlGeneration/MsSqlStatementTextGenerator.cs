using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Generates statement text for a given <see cref="SqlStatement"/>.
    /// </summary>
    /// <remarks>
    /// The generated code is similar to the basic <see cref="SqlStatementTextGenerator"/>,
    /// but does not include AS for table aliases.
    /// </remarks>
    internal sealed class MsSqlStatementTextGenerator : DasSqlStatementTextGeneratorBase
    {
        internal MsSqlStatementTextGenerator(ISqlGenerationStage stage)
            : base(stage)
        {
        }

        /// <summary>
        /// SQL Server takes no alias after the UPDATE target: the alias is the target and the
        /// table follows in FROM.
        /// </summary>
        internal override void BuildPseudoDelete(SqlStatement sqlStatement, SqlTable sqlTable, DasResolvedSimpleTableInfo tableInfo, ISqlCommandBuilder commandBuilder)
        {
            commandBuilder.AppendFormat("UPDATE \"{0}\" SET \"{0}\".\"{1}\" = {2}",
                tableInfo.TableAlias, tableInfo.Helper.DeletedColumnInfo.ColumnName, tableInfo.Helper.DeletedColumnInfo.IsDeletedLiteral);
            BuildFromPart(sqlStatement, commandBuilder);
            BuildWherePart(sqlStatement, commandBuilder);
        }

        internal override void BuildDeleteCore(SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
        {
            base.BuildDeleteCore(sqlStatement, commandBuilder);

            // Only the first table is used as the DELETE target. A FROM clause is added only when
            // that table resolves to a simple DAS table.
            var sqlTable = sqlStatement.SqlTables[0];
            if (sqlTable != null &&
                sqlTable.TableInfo is DasResolvedSimpleTableInfo resolvedSimpleTableInfo)
            {
                var tableIdentifier = resolvedSimpleTableInfo.Helper.TableIdentifier;
                // The schema and table names are written inside double quotes, for example
                // "dbo"."Orders".
                commandBuilder.AppendFormat(" FROM \"{0}\".\"{1}\"", tableIdentifier.SchemaName, tableIdentifier.TableName);
            }
        }
    }
}
