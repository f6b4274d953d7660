/*
 * Renders expressions as Oracle SQL and differs from the shared base visitor only for empty
 * collections. An empty constant collection or an empty SqlCollectionExpression is written as a
 * subquery that returns no rows, and everything else goes to the base implementation.
 */
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Represents Oracle toolchain version of the SQL generating expression visitor.
    /// </summary>
    internal sealed class OraSqlGeneratingExpressionVisitor : DasSqlGeneratingExpressionVisitorBase
    {
        /// <summary>
        /// FROM DUAL meets Oracle's need for a FROM clause, and WHERE 1 = 0 makes the subquery
        /// yield zero rows.
        /// </summary>
        private const string emptyCollection = "(SELECT NULL FROM \"SYS\".\"DUAL\" WHERE 1 = 0)";

        internal static void GenerateSql([NotNull] Expression expression, [NotNull] ISqlCommandBuilder commandBuilder, OraSqlGenerationStage stage)
        {
            _ = Check.Argument(expression, nameof(expression));
            _ = new OraSqlGeneratingExpressionVisitor(commandBuilder, stage).Visit(expression);
        }

        private OraSqlGeneratingExpressionVisitor([NotNull] ISqlCommandBuilder commandBuilder, [NotNull] ISqlGenerationStage stage)
            : base(commandBuilder, stage)
        {
        }

        /// <inheritdoc/>
        protected override sealed Expression VisitConstant([NotNull] ConstantExpression expression)
        {
            _ = Check.Argument(expression, nameof(expression));

            // A null value, or one that is not an ICollection such as a lazy sequence, goes to the
            // base even when it is empty. An empty int array, for example, has Count 0 and falls
            // through to the subquery.
            if (!(expression.Value is ICollection collection) || collection.Count > 0)
            {
                return base.VisitConstant(expression);
            }

            CommandBuilder.Append(emptyCollection);

            return expression;
        }

        /// <inheritdoc/>
        public override sealed Expression VisitSqlCollection(SqlCollectionExpression expression)
        {
            _ = Check.Argument(expression, nameof(expression));

            if (!(expression.Items is ICollection<Expression> collection) || collection.Count > 0)
            {
                return base.VisitSqlCollection(expression);
            }

            CommandBuilder.Append(emptyCollection);

            return expression;
        }
    }
}
