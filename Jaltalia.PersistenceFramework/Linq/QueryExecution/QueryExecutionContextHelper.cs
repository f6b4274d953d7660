/*
 * Builds the database-specific parts of a re-linq query pipeline: an expression tree parser, a
 * registry of result operator handlers and a method call transformer provider. Each factory starts
 * from the library's default registry and then registers this framework's extra or replacement
 * entries. Which entries are added depends on the DatabaseType argument, with separate branches
 * for Oracle, SQL Server and local SQL Server. The factories share no state except the cached
 * SqlLike MethodInfo, so they can be called in any order, and each call builds new registries.
 */
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Linq.ResultOperatorHandlers;
using Jaltalia.PersistenceFramework.Linq.Transformers;
using Remotion.Linq.Parsing.ExpressionVisitors.TreeEvaluation;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using Remotion.Linq.Parsing.Structure;
using Remotion.Linq.Parsing.Structure.ExpressionTreeProcessors;
using Remotion.Linq.Parsing.Structure.NodeTypeProviders;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;


namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    internal static class QueryExecutionContextHelper
    {
        /// <summary>
        /// Resolved once, when the class is initialised, from the SqlLike(string, string) overload.
        /// CreateTransformerProvider uses it as an exact MethodInfo key, so only calls to that
        /// overload reach LikeMethodCallTransformer.
        /// </summary>
        private static readonly System.Reflection.MethodInfo sqlLikeMethod =
            typeof(LinqExtensions)
               .GetStaticMethod(nameof(LinqExtensions.SqlLike), typeof(string), typeof(string));
        
        /// <summary>
        /// Builds a parser whose processing stage runs the registered expression transformers
        /// before clauses are built. Several transformers are registered for the same node kind,
        /// such as the four for BinaryExpression for every database, and all of them stay in the
        /// registry.
        /// </summary>
        internal static ExpressionTreeParser CreateExpressionParser(DatabaseType databaseType)
        {
            var registry = ExpressionTransformerRegistry.CreateDefault();
            registry.Register<System.Linq.Expressions.BinaryExpression>(new BooleanConstantExpressionTransformer());
            registry.Register<System.Linq.Expressions.BinaryExpression>(new EnumRecoveringExpressionTransformer());
            registry.Register<System.Linq.Expressions.ConditionalExpression>(new EvaluatingConditionalExpressionTransformer());
            registry.Register<System.Linq.Expressions.BinaryExpression>(new PointerComparisonExpressionTransformer());
            registry.Register<System.Linq.Expressions.MethodCallExpression>(new RemovingUselessCastAndOfTypeCallsExpressionTransformer());
            registry.Register<System.Linq.Expressions.UnaryExpression>(new SimplifyingUnaryExpressionTransformer());
            registry.Register<System.Linq.Expressions.MethodCallExpression>(new AsQueryableTransformer());

            // Only Oracle gets the string-concatenation and hardening transformers. Every other
            // database type uses just the common set above.
            if(databaseType == DatabaseType.Oracle)
            {
                registry.Register<System.Linq.Expressions.BinaryExpression>(new OraStringAddExpressionTransformer());
                registry.Register<System.Linq.Expressions.BinaryExpression>(new OraHardeningExpressionTransformer());
            }

            // The default processor wraps the registry in re-linq's standard chain of partial
            // evaluation followed by transformation. That is why the registry must be fully
            // populated before this call.
            var processor = ExpressionTreeParser.CreateDefaultProcessor(registry);
            var provider = ExpressionTreeParser.CreateDefaultNodeTypeProvider();
            // First() throws if the default provider has no MethodInfoBasedNodeTypeRegistry.
            // Registering CollectionCountExpressionNode on it makes calls to that node's Methods
            // parse into the custom node rather than a default one.
            var methodInfoBasedRegistry =
                provider.InnerProviders.OfType<MethodInfoBasedNodeTypeRegistry>().First();
            methodInfoBasedRegistry.Register(CollectionCountExpressionNode.Methods, typeof(CollectionCountExpressionNode));

            return new ExpressionTreeParser(provider, processor);
        }

        /// <summary>
        /// Starts from re-linq's defaults and then overrides First, Single and Skip for all
        /// databases. Registering a handler for an operator type that already has one replaces the
        /// earlier entry, so later registrations win.
        /// </summary>
        internal static ResultOperatorHandlerRegistry CreateResultOperatorHandler(DatabaseType databaseType)
        {            
            var resultOperatorHandler = ResultOperatorHandlerRegistry.CreateDefault();

            resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.FirstResultOperator), new DasFirstResultOperatorHandler());
            resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.SingleResultOperator), new DasSingleResultOperatorHandler());
            resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.SkipResultOperator), new DasSkipResultOperatorHandler());

            // On Oracle, Take and Average get Oracle handlers. DefaultIfEmpty is mapped to
            // ThrowingResultOperatorHandler instead of a translating handler.
            if(databaseType == DatabaseType.Oracle)
            {
                resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.TakeResultOperator), new OraTakeResultOperatorHandler());
                resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.AverageResultOperator), new OraAverageResultOperatorHandler());
                resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.DefaultIfEmptyResultOperator), new ThrowingResultOperatorHandler<Remotion.Linq.Clauses.ResultOperators.DefaultIfEmptyResultOperator>());
            }
            
            // This check is independent of the Oracle branch. For a type matching both checks,
            // this Take handler would be the one kept, because it is registered last.
            if(databaseType.IsSqlServer())
            {
                resultOperatorHandler.Register(typeof(Remotion.Linq.Clauses.ResultOperators.TakeResultOperator), new MsSqlTakeResultOperatorHandler());
            }

            return resultOperatorHandler;
        }

        /// <summary>
        /// Exact MethodInfo matches are registered first. The compound provider then consults the
        /// method-info, attribute-based and name-based registries in that order, and the first
        /// transformer found is used.
        /// </summary>
        internal static IMethodCallTransformerProvider CreateTransformerProvider(DatabaseType databaseType)
        {
            var methodInfoBasedRegistry = MethodInfoBasedMethodCallTransformerRegistry.CreateDefault();
            methodInfoBasedRegistry.Register(sqlLikeMethod, new LikeMethodCallTransformer());

            methodInfoBasedRegistry.Register(MaintainingAsQueryableMethodCallTransformer.SupportedMethods, new MaintainingAsQueryableMethodCallTransformer());
            methodInfoBasedRegistry.Register(BetweenMethodCallTransformer.SupportedMethods, new BetweenMethodCallTransformer());
            methodInfoBasedRegistry.Register(DasIsNullOrEmptyMethodCallTransformer.SupportedMethods, new DasIsNullOrEmptyMethodCallTransformer(databaseType));
            methodInfoBasedRegistry.Register(StringLengthMethodCallTransformer.SupportedMethods, new DasStringLengthMethodCallTransformer(databaseType));
            methodInfoBasedRegistry.Register(DasUpperMethodCallTransformer.SupportedMethods, new DasUpperMethodCallTransformer());
            methodInfoBasedRegistry.Register(DasStartsWithMethodCallTransformer.SupportedMethods, new DasStartsWithMethodCallTransformer());
            methodInfoBasedRegistry.Register(DasGetDateMethodCallTransformer.SupportedMethod, new DasGetDateMethodCallTransformer(databaseType));
            methodInfoBasedRegistry.Register(MathMethodCallTransformer.SupportedMethods, new MathMethodCallTransformer(databaseType));
            // The flag is true only for SqlServer and LocalSqlServer, compared directly rather
            // than through IsSqlServer. For Oracle it is false.
            methodInfoBasedRegistry.Register(DasContainsMethodCallTransformer.SupportedMethods, new DasContainsMethodCallTransformer(databaseType == DatabaseType.SqlServer || databaseType == DatabaseType.LocalSqlServer));

            // Exactly one branch runs. Any database type other than these three keeps only the
            // common transformers registered above.
            if(databaseType == DatabaseType.Oracle)
            {
                RegisterOracleSpecificTransformers(methodInfoBasedRegistry);
            }
            else if(databaseType == DatabaseType.SqlServer)
            {
                RegisterRealSqlServerSpecificTransformers(methodInfoBasedRegistry);
            }
            else if(databaseType == DatabaseType.LocalSqlServer)
            {                
                RegisterLocalSqlServerSpecificTransformers(methodInfoBasedRegistry);
            }
            // Attribute-based and name-based lookups come after the method-info registry, so an
            // exact MethodInfo entry takes precedence for the same call.
            var attributedRegistry = new AttributedMethodCallTransformerProvider();
            var nameBasedRegistry = NameBasedMethodCallTransformerRegistry.CreateDefault();
            var compoundProvider =
                new CompoundMethodCallTransformerProvider(
                    methodInfoBasedRegistry,
                    attributedRegistry,
                    nameBasedRegistry);

            return compoundProvider;
        }

        /// <summary>
        /// Replaces the string, conversion, date-add and search translations with Oracle versions,
        /// using the same SupportedMethods keys as the default transformers. Insert and Remove are
        /// routed to ThrowingMethodCallTransformer rather than to a translating transformer.
        /// </summary>
        private static void RegisterOracleSpecificTransformers(MethodInfoBasedMethodCallTransformerRegistry methodInfoBasedRegistry)
        {            
            methodInfoBasedRegistry.Register(ConcatMethodCallTransformer.SupportedMethods, new OraConcatMethodCallTransformer());
            methodInfoBasedRegistry.Register(ConvertMethodCallTransformer.SupportedMethods, new OraConvertMethodCallTransformer());
            methodInfoBasedRegistry.Register(SubstringMethodCallTransformer.SupportedMethods, new OraSubstringMethodCallTransformer());
            methodInfoBasedRegistry.Register(ToStringMethodCallTransformer.SupportedMethods, new OraToStringMethodCallTransformer());
            methodInfoBasedRegistry.Register(DateTimeAddMethodCallTransformer.SupportedMethods, new OraDateTimeAddMethodCallTransformer());
            methodInfoBasedRegistry.Register(IndexOfMethodCallTransformer.SupportedMethods, new OraIndexOfMethodCallTransformer());
            methodInfoBasedRegistry.Register(EndsWithMethodCallTransformer.SupportedMethods, new OraEndsWithMethodCallTransformer());            
            methodInfoBasedRegistry.Register(SqlContainsMethodCallTransformerBase.SupportedMethods, new OraSqlContainsMethodCallTransformer());

            methodInfoBasedRegistry.Register(InsertMethodCallTransformer.SupportedMethods, new ThrowingMethodCallTransformer());
            methodInfoBasedRegistry.Register(RemoveMethodCallTransformer.SupportedMethods, new ThrowingMethodCallTransformer());
        }

        /// <summary>
        /// Differs from the local SQL Server variant only in the SqlContains transformer. Both
        /// variants then add the shared stream transformers.
        /// </summary>
        private static void RegisterRealSqlServerSpecificTransformers(MethodInfoBasedMethodCallTransformerRegistry methodInfoBasedRegistry)
        {
            methodInfoBasedRegistry.Register(SqlContainsMethodCallTransformerBase.SupportedMethods, new MsSqlContainsMethodCallTransformer());
            RegisterSqlServerSpecificTransformersCore(methodInfoBasedRegistry);
        }

        private static void RegisterLocalSqlServerSpecificTransformers(MethodInfoBasedMethodCallTransformerRegistry methodInfoBasedRegistry)
        {
            // This uses the same SqlContains key as the other branches but supplies the local
            // variant of the transformer.
            methodInfoBasedRegistry.Register(SqlContainsMethodCallTransformerBase.SupportedMethods, new LocalSqlContainsMethodCallTransformer());
            RegisterSqlServerSpecificTransformersCore(methodInfoBasedRegistry);
        }

        /// <summary>
        /// Adds the stream Contains and Like transformers that both SQL Server variants share. It
        /// is not called on the Oracle path.
        /// </summary>
        private static void RegisterSqlServerSpecificTransformersCore(MethodInfoBasedMethodCallTransformerRegistry methodInfoBasedRegistry)
        {
            methodInfoBasedRegistry.Register(MsSqlStreamContainsMethodCallTransformer.SupportedMethods, new MsSqlStreamContainsMethodCallTransformer());
            methodInfoBasedRegistry.Register(MsSqlStreamLikeMethodCallTransformer.SupportedMethods, new MsSqlStreamLikeMethodCallTransformer());
        }
    }
}
