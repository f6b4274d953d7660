using System;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Linq
{
    /// <summary>Defines the skip result operator handler for the linq query
    /// result operators, which filters out 0 row count expressions.</summary>
    internal sealed class DasSkipResultOperatorHandler :
            SkipResultOperatorHandler
    {
        /// <summary>Generates SQL code for an <see cref="SkipResultOperator"/>.
        /// </summary>
        /// <param name="resultOperator">The result operator to handle.</param>
        /// <exception cref="ArgumentNullException">if any object is
        /// null.</exception>
        public override void HandleResultOperator(
                SkipResultOperator resultOperator,
                SqlStatementBuilder sqlStatementBuilder,
                UniqueIdentifierGenerator generator,
                ISqlPreparationStage stage,
                ISqlPreparationContext context)
        {
            Check.Argument(resultOperator, nameof(resultOperator));

            // A null result means the count is not an int constant; null <= 0 is false, so such
            // skips still reach the base handler.
            int? skipCount = LinqQueryHelper.GetIntConstant(
                    resultOperator.Count);
            // A constant skip of zero or less is dropped completely, so no row-offset clause is
            // generated for it.
            if (skipCount <= 0)
            {
                return;
            }

            base.HandleResultOperator(
                    resultOperator,
                    sqlStatementBuilder,
                    generator,
                    stage,
                    context);
        }
    }
}
