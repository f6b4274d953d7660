/*
 * LINQ query provider that is also queryable and exposes its LinqQueryContext.
 */
using System.Diagnostics.CodeAnalysis;
using Remotion.Linq.Clauses.ResultOperators;

namespace Jaltalia.PersistenceFramework.Linq
{
    internal interface ILinqQueryContextProvider : System.Linq.IQueryProvider, System.Linq.IQueryable
    {
        LinqQueryContext QueryContext { get; }
    }
}
