/*
 * Keeps one query-processing context per supported database dialect: Oracle, SQL Server and local
 * SQL Server. Each context is built the first time its static property is read. Its constructor
 * takes the expression parser, the method-call transformer provider and the result operator
 * handler registry for that dialect from QueryExecutionContextHelper. Callers take QueryParser
 * from a context and call CreateSqlPreparationStage for each query.
 */
using System;
using System.Linq.Expressions;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers;
using Jaltalia.PersistenceFramework.Linq.Transformers;
using Remotion.Linq.Parsing.Structure;
using Remotion.Linq.Parsing.Structure.ExpressionTreeProcessors;
using Remotion.Linq.Parsing.Structure.IntermediateModel;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    /// <summary>
    /// One context per database type, built lazily and thread-safely, holding the parser,
    /// transformers and result operator handlers for that SQL dialect.
    /// </summary>
    internal sealed class QueryExecutionContext
    {
        /// <summary>
        /// With isThreadSafe set to true, concurrent first reads build only one context. If the
        /// constructor throws, later reads of Value throw the same exception again.
        /// </summary>
        private static readonly Lazy<QueryExecutionContext> msSqlContext = new Lazy<QueryExecutionContext>(() => new QueryExecutionContext(DatabaseType.SqlServer), true);
        private static readonly Lazy<QueryExecutionContext> localMsSqlContext = new Lazy<QueryExecutionContext>(() => new QueryExecutionContext(DatabaseType.LocalSqlServer), true);
        private static readonly Lazy<QueryExecutionContext> oracleContext = new Lazy<QueryExecutionContext>(() => new QueryExecutionContext(DatabaseType.Oracle), true);
        private readonly IMethodCallTransformerProvider methodCallTransformerProvider;
        private readonly ResultOperatorHandlerRegistry resultOperatorHandlerRegistry;

        /// <summary>
        /// Private, so only the three lazy fields create instances, one per dialect.
        /// </summary>
        private QueryExecutionContext(DatabaseType databaseType)
        {
            // Only the three supported database types get a context; any other value throws.
            switch (databaseType)
            {
                case DatabaseType.Oracle:
                case DatabaseType.SqlServer:
                case DatabaseType.LocalSqlServer:
                    break;
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(databaseType);
            }
            // The parser wraps a dialect-specific expression parser, so the same LINQ expression
            // can give different query models for Oracle and SQL Server.
            QueryParser = new QueryParser(QueryExecutionContextHelper.CreateExpressionParser(databaseType));
            methodCallTransformerProvider = QueryExecutionContextHelper.CreateTransformerProvider(databaseType);
            resultOperatorHandlerRegistry = QueryExecutionContextHelper.CreateResultOperatorHandler(databaseType);
        }

        internal static QueryExecutionContext Oracle => oracleContext.Value;
        internal static QueryExecutionContext MsSql => msSqlContext.Value;
        internal static QueryExecutionContext LocalMsSql => localMsSqlContext.Value;
        internal QueryParser QueryParser { get; }

        /// <summary>
        /// A new stage per call; the generator supplied keeps identifiers unique within one query.
        /// </summary>
        internal ISqlPreparationStage CreateSqlPreparationStage(UniqueIdentifierGenerator generator)
        {
            // The transformer provider and handler registry are shared by every stage from this
            // context; only the generator is new for each call.
            return new DasSqlPreparationStage(methodCallTransformerProvider, resultOperatorHandlerRegistry, generator);
        }
    }
}
