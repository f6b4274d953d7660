using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.QueryExecution;
using Remotion.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Linq
{
    /// <summary>A wrapper class around an implementation of the <see cref="System.Linq"/>
    /// interfaces. It forwards all the introduced interface to the underlying
    /// implementation of the <see cref="System.Linq"/> but wraps it using the
    /// specified <see cref="LinqQueryContext"/>.</summary>
    /// <typeparam name="TResult">The element type associated with the query.
    /// </typeparam>
    [DebuggerTypeProxy(typeof(QueryableDebugView<>))]
    internal sealed class Queryable<TResult>
            : IOrderedQueryable<TResult>
            , ILinqQueryContextProvider
            , IQueryProvider
            , ICollection<TResult>
    {
        /// <summary>
        /// Shared by every query built on this instance through CreateQuery, so all derived queries
        /// run against the same data context, helper, caller, intention, limits, cancellation and
        /// timeout.
        /// </summary>
        private readonly LinqQueryContext queryContext;
        private readonly Expression queryExpression;
        /// <summary>
        /// Filled lazily on first enumeration and then reused, so each instance runs its query at
        /// most once; CopyTo may replace it with an array.
        /// </summary>
        private IEnumerable<TResult> queryResult;

        /// <summary>Initializes a new instance of the <see
        /// cref="Queryable{TResult}"/> class.</summary>
        /// <param name="queryContext">The context to use when building and
        /// executing this query.</param>
        private Queryable(LinqQueryContext queryContext)
        {
            this.queryContext = queryContext;
            // The root expression is a constant holding this queryable itself, which is how the
            // query tree refers back to its source table.
            queryExpression = Expression.Constant(this);
        }

        /// <summary>Initializes a new instance of the <see
        /// cref="Queryable{TResult}"/> class.</summary>
        /// <param name="queryContext">The context to use when building and
        /// executing this query.</param>
        /// <param name="expression">The root expression of this query.</param>
        private Queryable(LinqQueryContext queryContext, Expression expression)
        {
            // Derived queries must be sequences of TResult; any other expression type is rejected
            // here rather than failing later during execution.
            Check.TypeIs<IQueryable<TResult>>(expression.Type);

            this.queryContext = queryContext;
            queryExpression = expression;
        }


        #region Private properties

        /// <summary>Gets the enumeration this <see
        /// cref="Queryable{TResult}"/> represents.</summary>
        private IEnumerable<TResult> QueryResult =>
                LazyInitializer.EnsureInitialized(
                        ref queryResult,
                        GenerateResult);

        #endregion


        #region System.Object member overrides

        /// <summary>Returns the canonical short name of this object.</summary>
        /// <returns>A short name of this object.</returns>
        public sealed override string ToString() =>
                TypeDisplayHelper.GetShortTypeNameWithParameters(
                        typeof(Queryable<TResult>))
                + "["
                + queryContext.Helper.TableIdentifier
                + "]";

        #endregion


        #region Internal functions

        /// <summary>Creates a new instance of the <see
        /// cref="Queryable{TResult}"/> class.</summary>
        /// <param name="context">The managing object.</param>
        /// <param name="helper">The helper for data manipulation.</param>
        /// <param name="caller">The method that was called.</param>
        /// <param name="intention">The uncertain intention of callees.</param>
        /// <param name="maxStringLength">The maximum length a string or binary
        /// field may have, or <see langword="null"/> if no restrictions apply.
        /// The default is <see langword="null"/>.</param>
        /// <param name="cancellationToken">The cancellation token, if specified
        /// for async execution.</param>
        /// <param name="timeout">The optional CommandTimeout, if set.</param>
        internal static IQueryable<TResult> Create(
                DataContextBase context,
                IDataContextHelper helper,
                MethodBase caller,
                LinqQueryIntention intention,
                int? maxStringLength,
                CancellationToken cancellationToken,
                TimeSpan? timeout)
        {
            Check.Context(context);
            Check.Argument(helper, nameof(helper));
            // Unsupported database types fail here, when the query is created, instead of on the
            // first enumeration.
            QueryExecutorBridge<TResult>.EnsureSupported(
                    helper.TableCache.DatabaseInfo.DatabaseType);

            var queryable = new Queryable<TResult>(
                    new LinqQueryContext(
                            context,
                            helper,
                            caller,
                            intention,
                            maxStringLength,
                            cancellationToken,
                            timeout));

            // Without a discriminator the plain table query is returned; with one, every query
            // gets a filter that keeps only rows matching this result type.
            var discriminator = helper.Discriminator;
            if (discriminator == null)
            {
                return queryable;
            }

            // The parameter name is the short type name in lower case with a "$" prefix, so a
            // TResult named Order gives "$order".
            var binding = Expression.Parameter(
                    typeof(TResult),
                    $"${TypeDisplayHelper.GetShortTypeName(typeof(TResult)).ToLowerInvariant()}");
            return queryable.Where(
                    Expression.Lambda<Func<TResult, bool>>(
                            discriminator.GetMatchExpression(binding),
                            binding));
        }

        /// <summary>Creates an instance of <see cref="Queryable{TResult}"/>
        /// with the specified generic type part.</summary>
        /// <typeparam name="T">The type of object that is being created.
        /// </typeparam>
        /// <param name="genericType">The generic type part.</param>
        /// <param name="queryContext">The context to use when building and
        /// executing this query.</param>
        /// <param name="expression">The expression to use.</param>
        private static T CreateInstance<T>(
                Type genericType,
                LinqQueryContext queryContext,
                Expression expression)
        {
            // Reflection reports constructor failures as TargetInvocationException; the wrapper
            // passes the inner exception on, so callers see the real error.
            try
            {
                // The generic argument is the element type of the expression, so an expression of
                // IQueryable<Customer> builds the Customer variant.
                return (T)LinqQueryHelper.CreateInstance(
                        genericType.MakeGenericType(
                                LinqQueryHelper.GetElementType(
                                        expression.Type)),
                        queryContext,
                        expression);
            }
            catch (TargetInvocationException e)
            {
                throw e.WrapWithInnerException();
            }
        }

        /// <summary>Generates the execution result.</summary>
        /// <returns>The execution result for this instance.</returns>
        private IEnumerable<TResult> GenerateResult() =>
                QueryExecutorBridge<IEnumerable<TResult>>.Execute(
                        queryContext,
                        queryExpression);

        #endregion


        #region Implementation of IQueryable

        Type IQueryable.ElementType => typeof(TResult);
        Expression IQueryable.Expression => queryExpression;
        /// <summary>
        /// This instance is its own provider, so Where, Select and the like all come back through
        /// CreateQuery with the same context.
        /// </summary>
        IQueryProvider IQueryable.Provider => this;

        #endregion


        #region Implementation of IEnumerable

        /// <summary>Initiates the enumeration over the query result.</summary>
        /// <returns>An enumerator which returns all items of the result as
        /// untyped objects.</returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Initiates the enumeration over the query result.</summary>
        /// <returns>An enumerator which returns all items of the result as
        /// strongly typed objects.</returns>
        public IEnumerator<TResult> GetEnumerator() => QueryResult.GetEnumerator();

        #endregion


        #region Implementation of ILinqQueryContextProvider

        LinqQueryContext ILinqQueryContextProvider.QueryContext => queryContext;

        #endregion



        #region Implementation of IQueryProvider

        /// <summary>Creates a query based on an expression.</summary>
        /// <typeparam name="TQueryResult">The (element) type of the query. For
        /// enumeration queries, this type needs to be an
        /// <see cref="IEnumerable{T}"/> instance and the underlying
        /// <see cref="Type.GetGenericArguments"/> type specifies the type of
        /// the enumeration.</typeparam>
        /// <param name="expression">The expression used for the query to
        /// create.</param>
        [SuppressMessage(
                "Code Analysis",
                "CA1061:Do not hide base class methods.",
                Justification =
                        "Required by the LINQ framework structure / architecture.")]
        IQueryable<TQueryResult> IQueryProvider.CreateQuery<TQueryResult>(
                Expression expression) =>
                new Queryable<TQueryResult>(queryContext, expression);

        /// <summary>Creates a query based on an expression.</summary>
        /// <param name="expression">The expression used for the query to
        /// create.</param>
        IQueryable IQueryProvider.CreateQuery(Expression expression) =>
                CreateInstance<IQueryable>(
                        typeof(Queryable<>),
                        queryContext,
                        Check.Argument(expression, nameof(expression)));

        /// <summary>Executes a query based on an expression.</summary>
        /// <typeparam name="TQueryResult">The (computed) return type of this
        /// query.</typeparam>
        /// <param name="expression">The expression used for the query to
        /// execute.</param>
        /// <returns>The result of the query.</returns>
        [SuppressMessage(
                "Code Analysis",
                "CA1061:Do not hide base class methods.",
                Justification =
                        "Required by the LINQ framework structure / architecture.")]
        TQueryResult IQueryProvider.Execute<TQueryResult>(Expression expression) =>
                QueryExecutorBridge<TQueryResult>.Execute(
                        queryContext,
                        Check.Argument(expression, nameof(expression)));

        /// <summary>Executes a query based on an expression.</summary>
        /// <param name="expression">The expression used for the query to
        /// execute.</param>
        /// <returns>The result of the query.</returns>
        public object Execute(Expression expression) =>
                CreateInstance<IExecutor>(
                        typeof(QueryExecutorBridge<>),
                        queryContext,
                        Check.Argument(
                                expression,
                                nameof(expression))).Execute();

        #endregion


        #region Implementation of ICollection

        /// <summary>
        /// Count runs the query if it has not run yet, and enumerates the whole result again unless
        /// the result is already a collection.
        /// </summary>
        int ICollection<TResult>.Count =>
                QueryResult is ICollection<TResult> collection
                        ? collection.Count
                        : QueryResult.Count();
        /// <summary>
        /// The query result can never be changed through ICollection; Add, Clear and Remove always
        /// throw.
        /// </summary>
        bool ICollection<TResult>.IsReadOnly => true;

        void ICollection<TResult>.Add(TResult item) =>
                throw ExceptionBuilder.InvalidOperation(LinqErrors.QueryIsReadonly);
        void ICollection<TResult>.Clear() =>
                throw ExceptionBuilder.InvalidOperation(LinqErrors.QueryIsReadonly);
        bool ICollection<TResult>.Contains(TResult item) =>
                QueryResult is ICollection<TResult> collection
                        ? collection.Contains(item)
                        : QueryResult.Contains(item);
        void ICollection<TResult>.CopyTo(TResult[] array, int arrayIndex)
        {
            // A non-collection result is turned into an array once and cached, so later calls
            // reuse the array instead of running the query again.
            if (QueryResult is not ICollection<TResult> collection)
            {
                queryResult = QueryResult.ToArray();
                collection = (ICollection<TResult>)queryResult;
            }

            collection.CopyTo(array, arrayIndex);
        }
        bool ICollection<TResult>.Remove(TResult item) =>
                throw ExceptionBuilder.InvalidOperation(LinqErrors.QueryIsReadonly);

        #endregion
    }
}
