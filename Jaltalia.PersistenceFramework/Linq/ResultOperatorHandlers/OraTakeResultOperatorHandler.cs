/*
 * Translates a Take operator into an Oracle ROWNUM filter. If the prepared limit is the constant
 * int.MaxValue, nothing is added. Otherwise the statement is given a ROWNUM row-number selector,
 * wrapped in a subquery first when it has orderings, and its data info is updated. Finally a WHERE
 * condition limits ROWNUM to the current row offset plus the count.
 */
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    internal sealed class OraTakeResultOperatorHandler : DasResultOperatorHandlerBase<TakeResultOperator>
    {
        public sealed override void HandleResultOperator(TakeResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder,
            UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
        {
            Check.Argument(resultOperator, "resultOperator");
            Check.Argument(sqlStatementBuilder, "sqlStatementBuilder");
            Check.Argument(stage, "stage");
            var limit = stage.PrepareTopExpression(resultOperator.Count, context);
            // A non-constant limit never equals int.MaxValue here, so it always gets the ROWNUM
            // filter.
            if (LinqQueryHelper.GetIntConstant(limit) == int.MaxValue)
            { // no limit was extracted but set the max value
                return;
            }
            EnsureOracleRowNumberExpression(sqlStatementBuilder, generator, stage, context);
            UpdateDataInfo(resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
            sqlStatementBuilder.AddWhereCondition(Expression.LessThanOrEqual(sqlStatementBuilder.RowNumberSelector, GetUpperRowBound(
                sqlStatementBuilder.CurrentRowNumberOffset, limit)));
        }

        private void EnsureOracleRowNumberExpression(SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator,
            ISqlPreparationStage stage, ISqlPreparationContext context)
        {
            Check.Argument(sqlStatementBuilder, "sqlStatementBuilder");
            Check.Argument(stage, "stage");
            // The inherited checks run before the row-number test, so they apply even when a
            // selector already exists.
            EnsureNoTopExpression(sqlStatementBuilder, generator, stage, context);
            EnsureNoGroupExpression(sqlStatementBuilder, generator, stage, context);
            EnsureNoDistinctQuery(sqlStatementBuilder, generator, stage, context);

            // An existing row-number selector is reused, and no further wrapping happens.
            if (sqlStatementBuilder.RowNumberSelector != null) return;

            // Oracle assigns ROWNUM before ORDER BY is applied, so an ordered statement is moved
            // into a subquery and ROWNUM is counted over its sorted output. Without this, the
            // limit would pick rows before sorting.
            if (sqlStatementBuilder.Orderings.Count > 0)
            {
                var subQueryStatement = sqlStatementBuilder.GetStatementAndResetBuilder();
                var subQueryTable = new SqlTable(new ResolvedSubStatementTableInfo(generator.GetUniqueIdentifier("q"),
                    subQueryStatement), JoinSemantics.Left);
                sqlStatementBuilder.SqlTables.Add(subQueryTable);

                var entity = new SqlTableReferenceExpression(subQueryTable);
                sqlStatementBuilder.SelectProjection = entity;
                sqlStatementBuilder.DataInfo = subQueryStatement.DataInfo;

                // Maps the outer projection onto the subquery reference so that later clauses
                // resolve against the wrapped statement.
                AddMappingForItemExpression(context, subQueryStatement.DataInfo, entity);
            }

            sqlStatementBuilder.RowNumberSelector = new SqlCustomTextExpression("ROWNUM", typeof (int));
        }

        /// <summary>
        /// Folds constants where both values are known and non-negative. For example, no offset
        /// with length 10 gives 10, and offset 20 with length 10 gives 30. With no offset and a
        /// non-constant length, the length expression is returned. Otherwise an Add expression is
        /// built.
        /// </summary>
        private static Expression GetUpperRowBound(Expression offsetExpression, Expression lengthExpression)
        {
            var length = LinqQueryHelper.GetIntConstant(lengthExpression);
            return offsetExpression == null ?
                length >= 0 ? MakeConstant(length.GetValueOrDefault()) : lengthExpression :
                LinqQueryHelper.GetIntConstant(offsetExpression) >= 0 && length >= 0 ?
                    MakeConstant(LinqQueryHelper.GetIntConstant(offsetExpression).GetValueOrDefault() + length.GetValueOrDefault()) :
                    Expression.Add(offsetExpression, lengthExpression);
        }
    }
}
