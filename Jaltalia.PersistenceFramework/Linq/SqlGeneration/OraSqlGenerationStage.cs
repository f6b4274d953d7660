/*
 * Produces Oracle SQL text for the shared generation stage, using a 30-character identifier limit.
 * Whole statements and DELETE statements are built by a new OraSqlStatementTextGenerator on each
 * call. Non-select expressions go to the Oracle expression visitor. Orderings are written here
 * with the direction spelled out, and any request for a TOP clause throws NotSupported.
 */
using JetBrains.Annotations;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq;
using Remotion.Linq.Clauses;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// ISqlGenerationStage is listed again so that this class can re-implement
    /// GenerateTextForOrdering explicitly. Calls made through that interface reach the Oracle
    /// version below.
    /// </summary>
    internal sealed class OraSqlGenerationStage : DasSqlGenerationStage, ISqlGenerationStage
    {
        /// <summary>
        /// Oracle allows identifiers of at most 30 characters, so generated aliases must stay
        /// within that length.
        /// </summary>
        private const int maxIdentifierLength = 30;

        internal OraSqlGenerationStage([NotNull] IPersistenceFrameworkMapper mapper, [NotNull] UniqueIdentifierGenerator generator)
            : base(mapper, generator, maxIdentifierLength)
        {
        }

        internal override sealed void GenerateTextForDeleteStatement([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] SqlStatement sqlStatement)
        {
            // A fresh generator is created for each call, so no text-generation state carries over
            // between statements.
            new OraSqlStatementTextGenerator(this)
                .BuildDelete(sqlStatement, commandBuilder);
        }

        internal override sealed void GenerateTextForStatement([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] SqlStatement sqlStatement, bool isOutermost)
        {
            new OraSqlStatementTextGenerator(this)
                .Build(sqlStatement, commandBuilder, isOutermost);
        }

        public override sealed void GenerateTextForTopExpression([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] Expression expression)
        {
            // Oracle has no TOP clause. Any query that reaches TOP generation for Oracle fails
            // here.
            throw ExceptionBuilder.NotSupported(LinqErrors.TopNotSupportedInOracle);
        }

        /// <inheritdoc/>
        void ISqlGenerationStage.GenerateTextForOrdering(ISqlCommandBuilder commandBuilder, Ordering ordering)
        {
            _ = Check.Argument(commandBuilder, nameof(commandBuilder));
            _ = Check.Argument(ordering, nameof(ordering));

            // The direction name is upper-cased, so Ascending becomes ASCENDING and Descending
            // becomes DESCENDING.
            this.GenerateTextForOrderByExpression(commandBuilder, ordering.Expression);

            commandBuilder.AppendFormat(" {0}", ordering.OrderingDirection.ToString().ToUpperInvariant());
        }

        /// <summary>
        /// Routing through the Oracle visitor means an empty collection constant or an empty SQL
        /// collection is written as a subquery that returns no rows, instead of an empty IN list.
        /// </summary>
        protected override void GenerateTextForNonSelectExpression([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] Expression expression)
        {
            OraSqlGeneratingExpressionVisitor.GenerateSql(expression, commandBuilder, this);
        }
    }
}
