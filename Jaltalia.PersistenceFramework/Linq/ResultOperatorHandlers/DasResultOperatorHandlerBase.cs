/*
 * Lets derived handlers add a result operator of their own while handling another one.
 * InjectTakeOperator wraps a count in a TakeResultOperator and passes it to whatever handler the
 * preparation stage has registered for that operator type, so the injected Take is processed the
 * same way a user-written Take would be.
 */
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.Clauses;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    /// <summary>
    /// Represents base type for self-defined Linq operations handlers.
    /// </summary>
    internal abstract class DasResultOperatorHandlerBase<TResultOperator> : ResultOperatorHandler<TResultOperator>
        where TResultOperator : ResultOperatorBase
    {
        private static void HandleInjectedResultOperator(
            ResultOperatorBase resultOperator,
            SqlStatementBuilder sqlStatementBuilder,
            UniqueIdentifierGenerator generator,
            ISqlPreparationStage stage,
            ISqlPreparationContext context)
        {
            // The registry is read through DefaultSqlPreparationStage, so any other stage type
            // makes this cast throw InvalidCastException.
            var dasStage = (DefaultSqlPreparationStage)stage;
            var resultOperatorType = resultOperator.GetType();
            var handler = dasStage.ResultOperatorHandlerRegistry.GetItem(resultOperatorType);
            handler.HandleResultOperator(resultOperator, sqlStatementBuilder, generator, stage, context);
        }

        internal static void InjectTakeOperator(
            int count,
            SqlStatementBuilder sqlStatementBuilder,
            UniqueIdentifierGenerator generator,
            ISqlPreparationStage stage,
            ISqlPreparationContext context)
        {
            var injected = new TakeResultOperator(MakeConstant(count));
            HandleInjectedResultOperator(injected, sqlStatementBuilder, generator, stage, context);
        }

        internal static Expression MakeConstant(int length)
        {
            // Counts up to 2 become a SqlLiteralExpression and larger ones a ConstantExpression.
            // For example, First passes 1 and Single passes 2, and both become literals, while 10
            // would become a constant.
            return length <= 2 ? (Expression)new SqlLiteralExpression(length, false) : Expression.Constant(length);
        }
    }
}
