/*
 * Supplies the SQL Server parts of SQL generation. Select and delete statements are built by a new
 * MsSqlStatementTextGenerator on each call, and non-select expressions are rendered by
 * MsSqlGeneratingExpressionVisitor; this stage is passed along to both.
 */
using JetBrains.Annotations;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal sealed class MsSqlGenerationStage : DasSqlGenerationStage
    {
        /// <summary>
        /// Handed to the base constructor as the identifier length limit for this database.
        /// </summary>
        private const int maxIdentifierLength = 128;

        internal MsSqlGenerationStage([NotNull] IPersistenceFrameworkMapper mapper, [NotNull] UniqueIdentifierGenerator generator)
            : base(mapper, generator, maxIdentifierLength)
        {
        }

        internal override sealed void GenerateTextForStatement([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] SqlStatement sqlStatement, bool isOutermost)
        {
            // A new generator is created for each statement, with this stage as the one it calls
            // back into.
            new MsSqlStatementTextGenerator(this)
                .Build(sqlStatement, commandBuilder, isOutermost);
        }

        internal override sealed void GenerateTextForDeleteStatement([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] SqlStatement sqlStatement)
        {
            new MsSqlStatementTextGenerator(this)
                .BuildDelete(sqlStatement, commandBuilder);
        }

        /// <inheritdoc/>
        protected override void GenerateTextForNonSelectExpression([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] Expression expression)
        {
            MsSqlGeneratingExpressionVisitor.GenerateSql(expression, commandBuilder, this);
        }
    }
}
