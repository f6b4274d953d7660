/*
 * Loads rows of TData for a caller-supplied set of query parameters and stores them in the table
 * cache. Passing true to the base selects chunked storing, with one write lock per chunk. Execute
 * runs the query through DataCache and then stores the rows that were collected.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System.Collections.Generic;
    using Jaltalia.Data.Interfaces;

    internal sealed class MultiEntityQuery<TData> : ObjectQueryBase<TData>, IObjectQuery where TData : class, new() {
        private readonly ICollection<QueryObjectsParameter> queryParameters;

        internal MultiEntityQuery(ICollection<QueryObjectsParameter> queryParameters) : base(true) {
            Check.Argument(queryParameters, nameof(queryParameters));

            this.queryParameters = queryParameters;
        }

        internal void Execute() => DataCache.ExecuteQuery(this).StoreQueryResult();

        /// <summary>
        /// Contributes exactly the parameters captured at construction to the shared parameter
        /// collection.
        /// </summary>
        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters) => parameters.Add(queryParameters);
    }
}
