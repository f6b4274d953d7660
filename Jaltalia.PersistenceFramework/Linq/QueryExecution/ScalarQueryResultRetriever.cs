/*
 * Runs a command whose projection must have exactly one column and returns its single value
 * through DataCache.QueryScalar with date adjustment. In ExecuteScalar, the command is generated
 * before this constructor reads the mapper's projection columns.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
	internal sealed class ScalarQueryResultRetriever<TResult> : QueryResultRetrieverBase<TResult>
	{
		internal ScalarQueryResultRetriever(SqlCommandData command, IPersistenceFrameworkMapper mapper)
			: base(command, mapper)
		{
			int columns = mapper.ProjectionColumns.Count;
			// A projection with no columns or with several columns throws before anything is
			// queried.
			if (columns == 0)
				throw InvalidOperation(LinqErrors.ScalarQueryReturnedNothing);

			if (columns != 1)
				throw InvalidOperation(LinqErrors.ScalarQueryReturnedMany);
		}



		internal override sealed TResult Retrieve()
		{
			return LinqQueryHelper.AdjustDateTime(DataCache.QueryScalar<TResult>(this.Database, this.Command, this.Parameters));
		}
	}
}
