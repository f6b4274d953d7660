using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    /// <summary>
    /// Represents Linq handler for the average operations for Oracle toolchain.
    /// </summary>
    /// <remarks>
    /// Fix the inexact average calculation.
    /// </remarks>
    internal sealed class OraAverageResultOperatorHandler : AggregationResultOperatorHandler<AverageResultOperator>
    {
        /// <inheritdoc/>
        public override AggregationModifier AggregationModifier => AggregationModifier.Average;
    }
}
