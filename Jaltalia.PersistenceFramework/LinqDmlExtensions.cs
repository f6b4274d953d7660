/*
 * Lets a LINQ query over business entities run as a set-based delete in the database. Delete
 * rewrites the query into a new Delete-intent query whose rows are filtered by an Any subquery
 * over the original query and hands it to QueryExecutor. Afterwards it evicts the deleted entities
 * from the local cache.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq;
using Jaltalia.PersistenceFramework.Linq.QueryExecution;

namespace Jaltalia.PersistenceFramework
{
    public static class LinqDmlExtensions
    {
        /// <summary>
        /// Matching entities are materialized before the command runs, because afterwards the query
        /// would no longer find them. This extra read is skipped when cache updating is off or the
        /// type's cache is empty. Returns the row count reported by the executor.
        /// </summary>
        public static int Delete<TEntity>(this IQueryable<TEntity> queryable, bool shouldUpdateLocalCache = true)
            where TEntity : class, IBusinessEntity
        {
            Check.Argument(queryable, nameof(queryable));
            Check.TypeIs<ILinqQueryContextProvider>(queryable.GetType());
            var newQueryable = WrapQueryableIntoSubSelect(queryable, LinqQueryIntention.Delete);
            var deletedItems = shouldUpdateLocalCache && DataContextHelper<TEntity>.Helper.TableCache.Cache.Count > 0
                ? queryable.ToList()
                : null;
            var rowsDeleted = QueryExecutor.ExecuteDmlCommand(newQueryable);

            deletedItems?.ForEach(entity => entity.RemoveFromCache());

            return rowsDeleted;
        }

        private static IQueryable<TEntity> WrapQueryableIntoSubSelect<TEntity>(IQueryable<TEntity> queryable, LinqQueryIntention intention)
            where TEntity : class, IBusinessEntity
        {
            // The new query reuses the original's data context, caller, cancellation token and
            // timeout; only the intention differs.
            var queryContext = ((ILinqQueryContextProvider)queryable).QueryContext;
            var subQuery = Queryable<TEntity>.Create(queryContext.DataContext, DataContextHelper<TEntity>.Helper,
                queryContext.Caller, intention, null, queryContext.CancellationToken, queryContext.Timeout);

            var outer = Expression.Parameter(typeof(TEntity), "outer");
            // Reflection selects the overload Any<T>(IQueryable<T>, Expression<Func<T, bool>>),
            // because the parameterless Any overload shares the same name.
            var exists = typeof(System.Linq.Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Single(m => m.Name == nameof(System.Linq.Queryable.Any)
                             && m.IsGenericMethodDefinition && m.IsStatic
                             && m.GetGenericArguments().Length == 1
                             && m.GetParameters().Length == 2
                             && m.ReturnType == typeof(bool)
                             && m.GetParameters().Select(p => p.ParameterType)
                                 .SequenceEqual(new[]
                                 {
                                     typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                     typeof(Expression<>).MakeGenericType(
                                         typeof(System.Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                 }))
                .MakeGenericMethod(typeof(TEntity));
            var inner = Expression.Parameter(typeof(TEntity), "inner");
            // Builds outer => queryable.Any(inner => inner == outer), so a row of the new query is
            // kept only when the original query yields an equal entity. The original query is
            // embedded as a property of a constant anonymous object, the same shape a captured
            // local variable takes inside a lambda expression.
            return subQuery.Where(Expression.Lambda<System.Func<TEntity, bool>>(
                Expression.Call(
                    method: exists,
                    arg0: Expression.Property(Expression.Constant(new
                    {
                        queryable
                    }), "queryable"),
                    arg1: Expression.Quote(Expression.Lambda<System.Func<TEntity, bool>>(Expression.Equal(inner, outer), inner))),
                outer));
        }
    }
}
