/*
 * SQL preparation stage that checks FROM sources and routes statement preparation through
 * DasSqlPreparationQueryModelVisitor. PrepareFromExpression rejects in-memory collections before
 * the base handles the source. PrepareSqlStatement builds a fresh visitor for each statement using
 * this stage's generator and handler registry.
 */
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    internal sealed class DasSqlPreparationStage : DefaultSqlPreparationStage
    {
        internal DasSqlPreparationStage(IMethodCallTransformerProvider methodCallTransformerProvider,
            ResultOperatorHandlerRegistry resultOperatorHandlerRegistry, UniqueIdentifierGenerator generator)
            : base(methodCallTransformerProvider, resultOperatorHandlerRegistry, generator) {}

        public sealed override FromExpressionInfo PrepareFromExpression(Expression fromExpression, ISqlPreparationContext context,
            System.Func<ITableInfo, SqlTable> tableGenerator, OrderingExtractionPolicy orderingExtractionPolicy)
        {
            return base.PrepareFromExpression(ValidateConstant(fromExpression), context, tableGenerator, orderingExtractionPolicy);
        }

        private static Expression ValidateConstant(Expression fromExpression)
        {
            // Non-constants, non-enumerable constants, IQueryable sources, strings, and
            // enumerables with no detectable element type pass through unchanged. Any other
            // constant collection, such as a List<int> used as a query source, throws
            // LinqPreparingConstantError.
            if (!(fromExpression is ConstantExpression expression)) return fromExpression;
            if (!(expression.Value is IEnumerable collection) || collection is IQueryable || collection.GetType() == typeof(string)) return fromExpression;
            if (LinqQueryHelper.GetElementType(collection.GetType()) == null) return fromExpression;
            throw ExceptionBuilder.InvalidOperation(LinqErrors.LinqPreparingConstantError, expression);
        }

        /// <summary>
        /// Override needed as the base implementation uses the Visitor cached as a static.
        /// </summary>
        public override SqlStatement PrepareSqlStatement(QueryModel queryModel, ISqlPreparationContext parentContext)
        {
            // Passes this stage in so that nested subqueries are prepared by the same overrides.
            return DasSqlPreparationQueryModelVisitor.TransformQueryModel(queryModel, parentContext, this, UniqueIdentifierGenerator, ResultOperatorHandlerRegistry);
        }
    }
}
