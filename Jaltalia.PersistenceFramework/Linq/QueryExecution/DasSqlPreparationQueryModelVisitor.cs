/*
 * Query model visitor used by DasSqlPreparationStage. It widens what counts as a constant
 * collection during SQL preparation. TransformQueryModel validates its arguments, builds a new
 * visitor for each call, visits the model and returns the resulting SqlStatement, so no visitor
 * state is shared between queries.
 */
using System.Collections;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    internal sealed class DasSqlPreparationQueryModelVisitor : SqlPreparationQueryModelVisitor
    {
        internal static SqlStatement TransformQueryModel(QueryModel queryModel,
            ISqlPreparationContext parentPreparationContext, ISqlPreparationStage stage,
            UniqueIdentifierGenerator generator, ResultOperatorHandlerRegistry resultOperatorHandlerRegistry)
        {
            var visitor = new DasSqlPreparationQueryModelVisitor(parentPreparationContext, Check.Argument(stage, "stage"),
                Check.Argument(generator, "generator"), Check.Argument(resultOperatorHandlerRegistry, "resultOperatorHandlerRegistry"));
            Check.Argument(queryModel, "queryModel").Accept(visitor);
            return visitor.GetSqlStatement();
        }

        private DasSqlPreparationQueryModelVisitor(ISqlPreparationContext parentContext, ISqlPreparationStage stage, UniqueIdentifierGenerator generator,
            ResultOperatorHandlerRegistry resultOperatorHandlerRegistry)
            : base(parentContext, stage, generator, resultOperatorHandlerRegistry) {}

        /// <summary>
        /// Modified the base method to handle entity collecions.
        /// </summary>
        protected override bool TryGetConstantCollection(ConstantExpression expression, out ICollection collection)
        {
            // The base recognition is tried first, and a success there is kept unchanged.
            if (base.TryGetConstantCollection(expression, out collection)) return true;

            // Any other enumerable whose element type is not a business entity is accepted if it
            // can be converted to an array. Entity collections are not treated as constant
            // collections here.
            if (expression.Value is IEnumerable valueCollection &&
                !typeof(IBusinessEntity).IsAssignableFrom(LinqQueryHelper.GetElementType(valueCollection.GetType())) &&
                LinqQueryHelper.TryConvertToArray(valueCollection, out collection))
            {
                return true;
            }
            return false;
        }
    }
}
