/*
 * Extends the same multi-table query with debug hooks that only reach members implementing
 * IObjectQueryDebug; all other members are silently left out. The member notifications and the
 * flattened parameter list both follow collection order.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Jaltalia.Collections.Generic;
    using Jaltalia.Data.Interfaces;

    internal abstract partial class MultiTableQueryBase<TQuery> {
        void IObjectQueryDebug.NotifyAfterConsolidation(ICollection<QueryObjectsParameter> parameters) {
            foreach (var query in this.OfType<IObjectQueryDebug>()) {
                query.NotifyAfterConsolidation(parameters);
            }
        }

        IEnumerable<QueryObjectsParameter> IObjectQueryDebug.QueryParameters => from query in this.OfType<IObjectQueryDebug>()
                                                                                from parameter in query.QueryParameters
                                                                                select parameter;
    }
}
