/*
 * Result operator handler that never translates its operator and always throws the NotSupported
 * exception built by ThrowingMethodCallTransformer.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Transformers;
using System;
using System.Linq;
using Remotion.Linq;
using Remotion.Linq.Clauses;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    /// <summary>
    /// Handle result operator by throwing <see cref="NotSupportedException" />.
    /// </summary>
    internal sealed class ThrowingResultOperatorHandler<TResultOperator> : ResultOperatorHandler<TResultOperator> where TResultOperator : ResultOperatorBase
    {
        public sealed override void HandleResultOperator(TResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder,
            UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
        {
            // The exception names Queryable, the operator's text, and the statement's current
            // select projection. The builder argument is checked before the exception is built.
            throw ThrowingMethodCallTransformer.NotSupported(
                typeof(Queryable), resultOperator.ToString(), Check.Argument(sqlStatementBuilder, "sqlStatementBuilder").SelectProjection);
        }
    }
}
