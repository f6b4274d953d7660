using JetBrains.Annotations;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Represents a visitor that generates a FROM clause.
    /// </summary>
    /// <remarks>
    /// This visitor is based on a combination of <see cref="SqlSimpleTableTextGenerator"/>
    /// and <see cref="SqlFromTextGenerator"/> tweaked to handle CROSS APPLY
    /// when joining tables.
    /// </remarks>
    internal sealed class DasTableAndJoinTextGenerator : SqlTableAndJoinTextGenerator, ITableInfoVisitor, IJoinInfoVisitor
    {
        /// <summary>
        /// A FROM source with one NULL row, used when a query has to start with a left-joined
        /// table, so OUTER APPLY or LEFT OUTER JOIN has a left side to attach to.
        /// </summary>
        private const string emptyTableDefault = "(SELECT NULL AS \"Empty\") \"Empty\"";

        /// <summary>
        /// Oracle needs a FROM in every SELECT, so the one-row source selects from SYS.DUAL.
        /// </summary>
        private const string emptyTableOracle = "(SELECT NULL AS \"Empty\" FROM \"SYS\".\"DUAL\") \"Empty\"";

        private const string crossApply = " CROSS APPLY ";
        private const string crossJoin = " CROSS JOIN ";
        private const string innerJoin = " INNER JOIN ";
        private const string outerApply = " OUTER APPLY ";
        private const string outerJoin = " LEFT OUTER JOIN ";

        private readonly string emptyTable;
        private readonly bool isFirstTable;
        private readonly DatabaseType databaseType;

        /// <summary>
        /// Generates SQL for the given <see cref="SqlTable"/>, appending it to the <see cref="ISqlCommandBuilder"/> associated with this visitor.
        /// </summary>
        /// <param name="sqlTable">The data source to emit SQL for.</param>
        /// <param name="commandBuilder">Used to build the command text.</param>
        /// <param name="stage">Provides resolved representations of items in the command text.</param>
        /// <param name="isFirstTable">Indicates whether <paramref name="sqlTable"/> is the first SQLTable in the list of SQLTables that make up the FROM clause.</param>
        /// <param name="databaseType">Data base type.</param>
        public static void GenerateSql(
            SqlTable sqlTable,
            ISqlCommandBuilder commandBuilder,
            ISqlGenerationStage stage,
            bool isFirstTable,
            DatabaseType databaseType)
        {
            Check.Argument(sqlTable, nameof(sqlTable));
            Check.Argument(commandBuilder, nameof(commandBuilder));
            Check.Argument(stage, nameof(stage));

            // The table itself is written with the caller's isFirstTable flag, which decides
            // whether a separator or the empty-table prefix comes first.
            new DasTableAndJoinTextGenerator(commandBuilder, stage, isFirstTable, databaseType)
                .GenerateTextForSqlTable(sqlTable);
            // Joins always follow a table, so they are generated with isFirstTable false.
            if (sqlTable.JoinedTables.Any())
            {
                // A new visitor is made here rather than reusing the first, because isFirstTable
                // is readonly and must be false for joins.
                new DasTableAndJoinTextGenerator(commandBuilder, stage, false, databaseType)
                    .GenerateSqlForJoins(sqlTable);
            }
        }

        private DasTableAndJoinTextGenerator(
            ISqlCommandBuilder commandBuilder,
            ISqlGenerationStage stage,
            bool isFirstTable,
            DatabaseType databaseType)
            : base(commandBuilder, stage)
        {
            this.isFirstTable = isFirstTable;
            this.emptyTable = databaseType == DatabaseType.Oracle ? emptyTableOracle : emptyTableDefault;
            this.databaseType = databaseType;
        }

        /// <summary>
        /// Generates SQL for all joined tables (and their joined tables) of the given <see cref="SqlTableBase"/>, appending them to the <see cref="ISqlCommandBuilder"/> associated with this visitor.
        /// </summary>
        /// <param name="sqlTable">The <see cref="SqlTableBase"/> whose joined tables' SQLs should be generated.</param>
        private void GenerateSqlForJoins(SqlTableBase sqlTable)
        {
            // Recurse into joins
            foreach (var joinedTable in sqlTable.JoinedTables)
            {
                GenerateTextForSqlJoinedTable(joinedTable);
                GenerateSqlForJoins(joinedTable);
            }
        }

        /// <summary>
        /// Generates text for the given SQL table.
        /// </summary>
        /// <param name="sqlTable">The SQL table to generate the SQL text for.</param>
        /// <remarks>
        /// This was factored out of the <see cref="SqlTable"/> overload because joined
        /// tables are also instances of <see cref="SqlTable"/>. Based on
        /// <see cref="SqlFromTextGenerator"/>.
        /// </remarks>
        private void GenerateTextForSqlTable(SqlTable sqlTable)
        {
            // A left-semantics table keeps outer semantics: Oracle gets LEFT OUTER JOIN, other
            // databases get OUTER APPLY. If it is first, the one-row empty table goes before it as
            // the left side.
            if (sqlTable.JoinSemantics == JoinSemantics.Left)
            {
                if (this.isFirstTable)
                {
                    CommandBuilder.Append(this.emptyTable);
                }

                if (this.databaseType == DatabaseType.Oracle)
                {
                    CommandBuilder.Append(outerJoin);
                }
                else
                {
                    CommandBuilder.Append(outerApply);
                }
            }
            else if (!this.isFirstTable)
            {
                // We're not at the beginning of the list, so separate tables with this delimiter.
                if (sqlTable.TableInfo is ResolvedSimpleTableInfo || this.databaseType == DatabaseType.Oracle)
                {
                    CommandBuilder.Append(crossJoin);
                }
                else
                {
                    CommandBuilder.Append(crossApply);
                }
            }

            _ = sqlTable.TableInfo.Accept(this);
        }

        private void GenerateTextForSqlJoinedTable(SqlJoinedTable joinedTable)
        {
            _ = Check.Argument(joinedTable, nameof(joinedTable));

            // A DasResolvedJoinInfo can ask for an INNER JOIN even when the join has left
            // semantics. Any other join info keeps the outer join.
            var useInnerJoinRatherThanOuterJoin = joinedTable.JoinInfo.GetResolvedJoinInfo() is DasResolvedJoinInfo resolvedJoinInfo &&
                                                  resolvedJoinInfo.UseInnerSemantics;

            if (joinedTable.JoinSemantics == JoinSemantics.Left && !useInnerJoinRatherThanOuterJoin)
            {
                CommandBuilder.Append(outerJoin);
            }
            else
            {
                CommandBuilder.Append(innerJoin);
            }

            _ = joinedTable.JoinInfo.Accept(this);
        }

        private ITableInfo DoVisitSubstatement([NotNull] ResolvedSubStatementTableInfo tableInfo)
        {
            _ = Check.Argument(tableInfo, nameof(tableInfo));

            // The substatement is wrapped in parentheses and followed by its alias without AS, so
            // the output is "(SELECT ...) alias".
            CommandBuilder.Append("(");
            Stage.GenerateTextForSqlStatement(CommandBuilder, tableInfo.SqlStatement);
            CommandBuilder.Append(") ");
            CommandBuilder.AppendIdentifier(tableInfo.TableAlias);

            return tableInfo;
        }

        ITableInfo ITableInfoVisitor.VisitSimpleTableInfo([NotNull] ResolvedSimpleTableInfo tableInfo)
        {
            _ = Check.Argument(tableInfo, nameof(tableInfo));

            // The table name and alias are separated only by a space, without AS, because Oracle
            // does not accept AS before a table alias.
            CommandBuilder.AppendIdentifier(tableInfo.TableName);
            CommandBuilder.Append(" ");
            CommandBuilder.AppendIdentifier(tableInfo.TableAlias);
            return tableInfo;
        }

        ITableInfo ITableInfoVisitor.VisitJoinedGroupingTableInfo([NotNull] ResolvedJoinedGroupingTableInfo tableInfo)
        {
            return this.DoVisitSubstatement(tableInfo);
        }

        IJoinInfo IJoinInfoVisitor.VisitResolvedJoinInfo(ResolvedJoinInfo joinInfo)
        {
            _ = Check.Argument(joinInfo, nameof(joinInfo));

            // Join infos that are not DasResolvedJoinInfo fall back to the base generator's join
            // text.
            if (joinInfo is not DasResolvedJoinInfo resolvedJoinInfo)
            {
                return base.VisitResolvedJoinInfo(joinInfo);
            }

            // The foreign table has to be written before ON, because the join condition refers to
            // its alias.
            _ = joinInfo.ForeignTableInfo.Accept(this);

            CommandBuilder.Append(" ON ");
            Stage.GenerateTextForJoinCondition(CommandBuilder, resolvedJoinInfo.JoinCondition);

            return joinInfo;
        }

        ITableInfo ITableInfoVisitor.VisitSubStatementTableInfo(ResolvedSubStatementTableInfo tableInfo)
        {
            return this.DoVisitSubstatement(tableInfo);
        }
    }
}
