/*
 * Queries one table with a single fixed parameter, which Prepare adds. The metadata-option
 * constructor builds a parameter for TData's table and passes false for the base flag. The
 * parameter constructor uses the given parameter and passes true.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System.Collections.Generic;

    using Jaltalia.Data.Interfaces;

    internal sealed class SingleQuery<TData> : ObjectQueryBase<TData>, IObjectQuery
        where TData : class, new()
    {
        private readonly QueryObjectsParameter queryParameter;

        /// <summary>
        /// The built parameter identifies TData's table and carries the requested metadata option.
        /// </summary>
        internal SingleQuery(MetadataOption metaOption)
            : this(new QueryObjectsParameter { TableIdentifier = PersistenceInfo<TData>.TableInfo.Identifier, MetadataOption = metaOption }, false)
        {
        }

        internal SingleQuery(QueryObjectsParameter queryParameter)
            : this(queryParameter, true)
        {
        }

        private SingleQuery(QueryObjectsParameter queryParameter, bool useLock)
            : base(useLock)
        {
            // The argument check runs after the base constructor.
            Check.Argument(queryParameter, nameof(queryParameter));

            this.queryParameter = queryParameter;
        }

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters) => parameters.Add(this.queryParameter);
    }
}
