/*
 * Renders a non-select expression as SQL Server text by running a new visitor over it; the class
 * adds no overrides, so all its behaviour comes from the shared base visitor.
 */
using JetBrains.Annotations;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal sealed class MsSqlGeneratingExpressionVisitor : DasSqlGeneratingExpressionVisitorBase
    {
        internal static void GenerateSql([NotNull] Expression expression, [NotNull] ISqlCommandBuilder commandBuilder, MsSqlGenerationStage stage)
        {
            _ = Check.Argument(expression, nameof(expression));
            // The visitor's return value is discarded, because its output is the text appended to
            // commandBuilder.
            _ = new MsSqlGeneratingExpressionVisitor(commandBuilder, stage).Visit(expression);
        }

        private MsSqlGeneratingExpressionVisitor([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] ISqlGenerationStage stage)
            : base(commandBuilder, stage)
        {
        }
    }
}
