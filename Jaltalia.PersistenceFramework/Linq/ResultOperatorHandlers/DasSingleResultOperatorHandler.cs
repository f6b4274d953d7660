using JetBrains.Annotations;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    /// <summary>
    /// Represents <see cref="SingleResultOperator"/> handler.
    /// </summary>
    internal sealed class DasSingleResultOperatorHandler : DasResultOperatorHandlerBase<SingleResultOperator>
    {
        /// <inheritdoc/>
        public override void HandleResultOperator(
            [NotNull] SingleResultOperator resultOperator,
            [NotNull] SqlStatementBuilder sqlStatementBuilder,
            [NotNull] UniqueIdentifierGenerator generator,
            [NotNull] ISqlPreparationStage stage,
            [NotNull] ISqlPreparationContext context)
        {
            // Two rows are fetched so that Single can tell apart one match and several matches.
            // Fewer than two rows are enough to detect both the single-result case and the
            // too-many case.
            _ = Check.Argument(sqlStatementBuilder, nameof(sqlStatementBuilder));

            // inject a Take (2) result operator and get an error if the result comes up empty

            InjectTakeOperator(2, sqlStatementBuilder, generator, stage, context);

            // just set the data info

            this.UpdateDataInfo(resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
        }
    }
}
