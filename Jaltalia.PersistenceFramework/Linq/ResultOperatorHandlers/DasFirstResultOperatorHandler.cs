using JetBrains.Annotations;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    /// <summary>
    /// Represents translation logic for the <see cref="FirstResultOperator"/> operator.
    /// </summary>
    internal sealed class DasFirstResultOperatorHandler : DasResultOperatorHandlerBase<FirstResultOperator>
    {
        /// <inheritdoc/>
        public override void HandleResultOperator(
            [NotNull] FirstResultOperator resultOperator,
            [NotNull] SqlStatementBuilder sqlStatementBuilder,
            [NotNull] UniqueIdentifierGenerator generator,
            [NotNull] ISqlPreparationStage stage,
            [NotNull] ISqlPreparationContext context)
        {
            // First becomes Take(1) through the registered Take handler, which gives each database
            // its own way of limiting rows.
            _ = Check.Argument(sqlStatementBuilder, nameof(sqlStatementBuilder));

            // inject a Take (1) result operator to get a limited result set

            InjectTakeOperator(1, sqlStatementBuilder, generator, stage, context);

            // just set the data info

            this.UpdateDataInfo(resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
        }
    }
}
