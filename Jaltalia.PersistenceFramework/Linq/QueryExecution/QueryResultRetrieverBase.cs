/*
 * Base class for the objects that run a generated SQL command through a mapper and return a result
 * of type T. It exposes the command text, the mapper's database name and the date-adjusted
 * parameter values to subclasses. It also builds exceptions that include the formatted command.
 */
using System;
using System.Linq;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
	internal abstract class QueryResultRetrieverBase<T> : IDisposable
	{
		readonly IPersistenceFrameworkMapper	mapper;
		readonly SqlCommandData		command;



		internal QueryResultRetrieverBase(SqlCommandData command, IPersistenceFrameworkMapper mapper)
		{
			this.command	= command;
			this.mapper	= mapper;
		}



		internal string Command => this.command.CommandText;


		internal string Database => this.mapper.DatabaseName;


		/// <summary>
		/// A new array is built on every access, with each parameter value passed through
		/// AdjustDateTime.
		/// </summary>
		internal object[] Parameters
			=> this.command.Parameters.Select(p => LinqQueryHelper.AdjustDateTime((object) p.Value)).ToArray();


		/// <summary>
		/// Does nothing by default, and subclasses that hold resources override it.
		/// </summary>
		[Annotations.MayOmitBaseMethodCall]
		public virtual void Dispose()
		{
		}


		internal abstract T Retrieve();


		internal Exception InvalidOperation(string reason)
		{
			return ExceptionBuilder.InvalidOperation(reason, QueryExecutor.FormatCommand(this.command));
		}


		internal Exception WrongXmlFormat(string node="???")
		{
			return ExceptionBuilder.WrongXmlFormat(LinqErrors.MalformedXml, node, QueryExecutor.FormatCommand(this.command));
		}
	}
}
