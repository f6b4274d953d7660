/*
 * Debug hooks for a query: a notification after parameter consolidation and read access to the
 * query parameters.
 */
using System.Collections.Generic;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IObjectQueryDebug
    {
        void NotifyAfterConsolidation(ICollection<QueryObjectsParameter> parameters);
        IEnumerable<QueryObjectsParameter> QueryParameters { get; }
    }
}
