using JetBrains.Annotations;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers
{
    internal sealed class MsSqlTakeResultOperatorHandler : TakeResultOperatorHandler
    {
        /// <summary>
        /// Handles the <see cref="TakeResultOperator"/>. This is called by
        /// <see cref="DefaultSqlPreparationStage"/> while constructing the <see cref="SqlStatement"/>
        /// for a query model.
        /// </summary>
        /// <param name="resultOperator">The result operator.</param>
        /// <param name="sqlStatementBuilder">The current <see cref="SqlStatementBuilder"/>. Information parsed from the query model
        /// is stored here while building SQL.</param>
        /// <param name="generator">Used to generate unique names for anonymous columns and tables.</param>
        /// <param name="stage">Gives access to the whole <see cref="DefaultSqlPreparationStage"/>.</param>
        /// <param name="context"><see cref="ISqlPreparationContext"/> containing information that components involved in preparing the SQL
        /// statement might need, and that is not specific to a query component handler.</param>
        public override void HandleResultOperator(
            [NotNull] TakeResultOperator resultOperator,
            [NotNull] SqlStatementBuilder sqlStatementBuilder,
            [NotNull] UniqueIdentifierGenerator generator,
            [NotNull] ISqlPreparationStage stage,
            [NotNull] ISqlPreparationContext context)
        {
            _ =
                Check.Argument(resultOperator, nameof(resultOperator));
            _ = Check.Argument(sqlStatementBuilder, nameof(sqlStatementBuilder));
            _ = Check.Argument(stage, nameof(stage));

            // A count that resolves to int.MaxValue means no limit, so no TOP is added and the
            // statement returns all rows.
            var topResults = stage.PrepareTopExpression(resultOperator.Count, context);
            if (LinqQueryHelper.GetIntConstant(topResults) == int.MaxValue)
            {
                return;
            }

            // Any other count goes to the base Take handling, for example Take(10) becomes TOP
            // (10).
            base.HandleResultOperator(resultOperator, sqlStatementBuilder, generator, stage, context);
        }
    }
}
