/*
 * Implements re-linq's IQueryExecutor and the static entry points that turn a LINQ expression into
 * SQL and run it. An expression is parsed into a QueryModel. The model then goes through
 * preparation, mapping resolution and SQL generation, and all three stages share one
 * UniqueIdentifierGenerator. Each executor holds the query context, a mapper built on it, and an
 * execution context chosen by database type. Retrievers read results through the mapper, and the
 * DML path sends text to DataCache. Each stage wraps its failures in a message naming that stage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Jaltalia.PersistenceFramework.Linq.SqlGeneration;
using Remotion.Linq;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
	internal sealed class QueryExecutor : IQueryExecutor
	{
		#region static fields

		static readonly JaltaliaLog logger = JaltaliaLog<QueryExecutor>.Log;

		#endregion


		readonly PersistenceFrameworkMapper	mapper;
		readonly LinqQueryContext		queryContext;
		readonly QueryExecutionContext		executionContext;



		internal QueryExecutor(LinqQueryContext queryContext)
		{
			// Resolved before the mapper is created, so an unsupported database type throws before
			// any mapper exists.
			this.executionContext = GetExecutionContext(queryContext.DatabaseType);
			this.mapper = new PersistenceFrameworkMapper(this.queryContext = queryContext);
		}


		internal static int ExecuteDmlCommand(IQueryable queryable)
		{
			// The queryable must implement ILinqQueryContextProvider, or the cast throws.
			return ExecuteDmlCommand(queryable.Expression, ((ILinqQueryContextProvider) queryable).QueryContext);
		}


		internal static int ExecuteDmlCommand(Expression expression, LinqQueryContext queryContext)
		{
			var executor = new QueryExecutor(queryContext);
			var query = executor.Parse(expression);
			var dmlCommand = executor.GenerateDmlCommand(query);
			// Only the parameter values are passed, in the builder's order, and their names are
			// dropped.
			return DataCache.ExecuteNonQuery(
				queryContext.Helper.TableIdentifier.DatabaseName,
				dmlCommand.CommandText,
				dmlCommand.Parameters.Select(p => p.Value)
			);
		}


		internal static T Execute<T>(Expression expression, LinqQueryContext queryContext)
		{
			var executor = new QueryExecutor(queryContext);
			var query = executor.Parse(expression);
			// re-linq's QueryModel.Execute calls back into this executor's collection, single or
			// scalar method, depending on the model's result operators.
			return (T) query.Execute(executor).Value;
		}


		internal static string FormatCommand(SqlCommandData sqlCommand)
		{
			return FormatCommand(new DmlCommandData(sqlCommand.CommandText, sqlCommand.Parameters));
		}


		internal static string FormatCommand(DmlCommandData sqlCommand)
		{
			var result = sqlCommand.CommandText;

			// For example, one parameter p0 with value 5 gives the command text, a newline, then
			// "p0=5". With no parameters the text is returned as it is.
			if (sqlCommand.Parameters.Length != 0)
				result += Environment.NewLine + string.Join(", ", sqlCommand.Parameters.Select(p => p.Name + "=" + p.Value));

			return result;
		}


		internal static QueryExecutionContext GetExecutionContext(DatabaseType databaseType)
		{
			QueryExecutionContext context;
			switch (databaseType)
			{
				case DatabaseType.SqlServer:
					context = QueryExecutionContext.MsSql;
					break;

				case DatabaseType.LocalSqlServer:
					context = QueryExecutionContext.LocalMsSql;
					break;

				case DatabaseType.Oracle:
					context = QueryExecutionContext.Oracle;
					break;

				default:
					// Any other database type has no execution context and is rejected.
					throw ExceptionBuilder.NotSupported(LinqErrors.UnsupportedDatabaseType, databaseType);
			}
			return context;
		}


		internal QueryModel Parse(Expression expression)
		{
			Check.Argument(expression, nameof(expression));

			try
			{
				return this.executionContext.QueryParser.GetParsedQuery(expression);
			}
			catch (Exception ex)
			{
				// The wrapped message carries both the original error text and the expression
				// being parsed.
				throw ex.WrapWithMessage(LinqErrors.LinqParsingError.FormatWith(ex.Message, expression));
			}
		}


		IEnumerable<T> DoExecuteCollection<T>(QueryModel queryModel, int? maxRecords)
		{
			// The retriever is disposed as soon as Retrieve returns, and it gets the row limit
			// along with the context's string length, cancellation token and timeout.
			using (var reader = new CollectionQueryResultRetriever<T>(this.GenerateSqlCommand(queryModel), this.mapper, maxRecords, this.queryContext.MaxStringLength, this.queryContext.CancellationToken, this.queryContext.Timeout))
				return reader.Retrieve();
		}


		/// <summary>
		/// Generates the command data for a query model.
		/// </summary>
		internal SqlCommandData GenerateSqlCommand(QueryModel queryModel)
		{
			// A single generator serves preparation, resolution and generation, so names created
			// in different stages do not collide.
			var uniqueIdentifierGenerator = new UniqueIdentifierGenerator();

			var prepared	= this.PrepareSqlStatement(Check.Argument(queryModel, nameof(queryModel)), uniqueIdentifierGenerator);
			var resolved	= this.ResolveSqlStatement(prepared, uniqueIdentifierGenerator);
			return this.GetSqlCommand(resolved, uniqueIdentifierGenerator);
		}


		SqlStatement PrepareSqlStatement(QueryModel queryModel, UniqueIdentifierGenerator generator)
		{
			try
			{
				// Preparation always starts from an empty statement builder.
				ISqlPreparationContext preparationContext = new SqlPreparationContext(new SqlStatementBuilder());
				return this.executionContext.CreateSqlPreparationStage(generator).PrepareSqlStatement(queryModel, preparationContext);
			}
			catch (Exception ex)
			{
				throw ex.WrapWithMessage(LinqErrors.LinqPreparationError.FormatWith(ex.Message, queryModel));
			}
		}


		SqlStatement ResolveSqlStatement(SqlStatement preparedStatement, UniqueIdentifierGenerator generator)
		{
			try
			{
				IMappingResolutionContext resolutionContext = new MappingResolutionContext();
				// A new resolution stage and context are created for each statement.
				var stage = new DasMappingResolutionStage(this.mapper, generator);
				return ((IMappingResolutionStage) stage).ResolveSqlStatement(preparedStatement, resolutionContext);
			}
			catch (Exception ex)
			{
				throw ex.WrapWithMessage(LinqErrors.LinqMappingResolutionError.FormatWith(ex.Message, preparedStatement));
			}
		}


		SqlCommandData GetSqlCommand(SqlStatement resolvedStatement, UniqueIdentifierGenerator generator)
		{
			try
			{
				var stage = this.mapper.CreateSqlGenerationStage(generator);
				ISqlCommandBuilder commandBuilder = new DasSqlCommandBuilder(stage);
				// The query comment, when set, goes into the builder before the statement text, so
				// it opens the command.
				if (!this.queryContext.Comment.IsNullOrEmpty())
					commandBuilder.Append(this.queryContext.Comment);
				stage.GenerateTextForOuterSqlStatement(commandBuilder, resolvedStatement);

				var sqlCommand = commandBuilder.GetCommand();
				// The formatted command is built only when debug logging is on.
				if (logger.IsDebugEnabled)
					logger.Debug(FormatCommand(sqlCommand));
				return sqlCommand;
			}
			catch (Exception ex)
			{
				throw ex.WrapWithMessage(LinqErrors.LinqSqlGenerationError.FormatWith(ex.Message, resolvedStatement));
			}
		}


		DmlCommandData GenerateDmlCommand(QueryModel queryModel)
		{
			var generator = new UniqueIdentifierGenerator();

			var prepared	= this.PrepareSqlStatement(queryModel, generator);
			var resolved	= this.ResolveSqlStatement(prepared, generator);

			try
			{
				var stage = this.mapper.CreateSqlGenerationStage(generator);
				var commandBuilder = new DasSqlCommandBuilder(stage);

				if (!this.queryContext.Comment.IsNullOrEmpty())
					commandBuilder.Append(this.queryContext.Comment);
				
				// Only Delete produces a statement. Update and Insert are rejected, and Select or
				// any other intention reaches the default error.
				switch (this.queryContext.Intention)
				{
					case LinqQueryIntention.Delete:
						stage.GenerateTextForDeleteStatement(commandBuilder, resolved);
						break;
					case LinqQueryIntention.Update:
					case LinqQueryIntention.Insert:
						throw new NotSupportedException();
					case LinqQueryIntention.Select:
					default:
						throw ExceptionBuilder.SwitchClauseDefaultError(this.queryContext.Intention);
				}

				var dmlCommand = commandBuilder.GetDmlCommand();
				if (logger.IsDebugEnabled)
					logger.Debug(FormatCommand(dmlCommand));
				return dmlCommand;
			}
			catch (Exception ex)
			{
				throw ex.WrapWithMessage(LinqErrors.LinqSqlGenerationError.FormatWith(ex.Message, resolved));
			}
		}


		#region IQueryExecutor implementation

		IEnumerable<T> IQueryExecutor.ExecuteCollection<T>(QueryModel queryModel)
		{
			Check.Argument(queryModel, nameof(queryModel));

			int? take = null;
			// Only the first Take operator is considered.
			var takeResultOperator = queryModel.ResultOperators.OfType<TakeResultOperator>().FirstOrDefault();
			if(takeResultOperator != null)
			{
				take = LinqQueryHelper.GetIntConstant(takeResultOperator.Count);
				// For example, Take(0) or Take(-3) yields null here, so no row limit is passed to
				// the retriever.
				if(take <= 0)
					take = null;
			}

			return this.DoExecuteCollection<T>(queryModel, take);
		}


		T IQueryExecutor.ExecuteScalar<T>(QueryModel queryModel)
		{
			using (var reader = new ScalarQueryResultRetriever<T>(GenerateSqlCommand(Check.Argument(queryModel, nameof(queryModel))), mapper))
				return reader.Retrieve();
		}


		[return: MaybeNull]
		T IQueryExecutor.ExecuteSingle<T>(QueryModel queryModel, bool returnDefaultWhenEmpty)
		{
			Check.Argument(queryModel, nameof(queryModel));

			int? take = null;
			// Single fetches two rows so that Single() can detect a second match and throw. First
			// needs only one row.
			if(queryModel.ResultOperators.OfType<SingleResultOperator>().Any())
				take = 2;
			else
			if(queryModel.ResultOperators.OfType<FirstResultOperator>().Any())
				take = 1;

			var results = DoExecuteCollection<T>(queryModel, take);
			// With an empty result, the OrDefault variants return default(T), while Single()
			// throws.
			return returnDefaultWhenEmpty ? results.SingleOrDefault() : results.Single();
		}

		#endregion
	}
}
