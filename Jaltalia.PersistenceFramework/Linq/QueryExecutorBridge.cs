using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.QueryExecution;
using System;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq
{
    /// <summary>A model class which combines storage values to execute a query.
    /// This class can not be inherited.</summary>
    /// <typeparam name="TResult">The (element) type of the result.</typeparam>
    internal sealed class QueryExecutorBridge<TResult>: IExecutor
    {
        /// <summary>
        /// Kept only for the untyped IExecutor path; the static Execute takes its arguments
        /// directly.
        /// </summary>
        private readonly Expression expression;
        private readonly LinqQueryContext queryContext;

        /// <summary>Initializes a new instance of the <see
        /// cref="QueryExecutorBridge{TResult}"/> class.</summary>
        /// <param name="queryContext">The context in which to (preferably)
        /// execute the query.</param>
        /// <param name="expression">The expression tree to execute.</param>
        /// <exception cref="ArgumentNullException">if either
        /// <paramref name="expression"/> or <paramref name="queryContext"/> is
        /// null.</exception>
        /// <exception cref="ArgumentException">if
        /// <paramref name="expression"/>.<see cref="Expression.Type"/> is not
        /// <typeparamref name="TResult"/> or one of its subclasses.
        /// </exception>
        internal QueryExecutorBridge(
                LinqQueryContext queryContext,
                Expression expression)
        {
            Check.Argument(expression, nameof(expression));
            Check.Argument(queryContext, nameof(queryContext));
            // TResult is the whole result type, for example IEnumerable<T> or a scalar, and the
            // expression must be assignable to it.
            Check.TypeIs<TResult>(expression.Type);

            this.expression = expression;
            this.queryContext = queryContext;
        }


        #region Public methods

        /// <summary>Ensures that the specified database type is supported for
        /// LINQ-to-Data queries.</summary>
        /// <param name="databaseType">The <see cref="DatabaseType"/> to check
        /// for.</param>
        /// <exception cref="NotSupportedException">if the associated <see
        /// cref="DatabaseType"/> is not supported by the currently configured
        /// query builder.</exception>
        internal static void EnsureSupported(DatabaseType databaseType)
        {
            // A database type without an execution context counts as unsupported, and a
            // NotSupportedException is thrown naming that type.
            if (QueryExecutor.GetExecutionContext(databaseType) == null)
            {
                throw ExceptionBuilder.NotSupported(
                        LinqErrors.UnsupportedDatabaseType,
                        databaseType);
            }
        }

        /// <summary>Executes the code and returns the execution result.
        /// </summary>
        /// <param name="queryContext">The storage to be used.</param>
        /// <param name="expression">The expression storage to be used.</param>
        /// <returns>A value containing the execution result; or <see
        /// langword="null"/> if no execution result is expected.</returns>
        internal static TResult Execute(
                LinqQueryContext queryContext,
                Expression expression) =>
                QueryExecutor.Execute<TResult>(
                        expression,
                        queryContext);

        #endregion


        #region Implementation of IExecutor

        /// <summary>
        /// Boxes the typed result so callers of the untyped IQueryProvider.Execute can get it
        /// without knowing TResult.
        /// </summary>
        object IExecutor.Execute() => Execute(queryContext, expression);

        #endregion
    }
}
