/*
 * Builds a table info from a data-context helper's entity type and identifier, and keeps the
 * helper for later use. The reference expression resolved by the base class is cached, so every
 * later ResolveReference call through the interface returns that same instance.
 */
using System.Linq.Expressions;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
	internal sealed class DasResolvedSimpleTableInfo
		:	ResolvedSimpleTableInfo
		,	IResolvedTableInfo
	{
        #region fields and constructors.
        private Expression expression;

        internal DasResolvedSimpleTableInfo ( IDataContextHelper helper,bool includeDatabaseName, string tableAlias )
	        : base ( helper.EntityType,helper.GetIdentifier ( includeDatabaseName ),tableAlias )
        {
            Helper = helper;
        }
        #endregion

        #region Properties
        internal IDataContextHelper Helper { get; }
		#endregion

        #region Explicit Interface Implementations
		/// <summary>
		/// <see cref="IResolvedTableInfo.ResolveReference"/>
		/// </summary>
        Expression IResolvedTableInfo.ResolveReference(SqlTableBase sqlTable, IMappingResolver mappingResolver, IMappingResolutionContext context,UniqueIdentifierGenerator generator)
        {
            // The first call stores the base result. Later calls ignore their arguments, even a
            // different table or resolver. A null result is not cached, so it is resolved again.
            if ( expression == null )
            {
	            expression = base.ResolveReference(sqlTable,mappingResolver,context,generator);
            }
            return expression;
        }
        #endregion
    }
}
