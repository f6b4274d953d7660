/*
 * Translates string length into the database's own length function and also supplies a zero-length
 * test shared with the IsNullOrEmpty transformer. Both paths get the function name from
 * GetStringLengthFunctionName using the database type, so supporting another database type means
 * extending that one switch.
 */
using System;
using System.Linq.Expressions;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasStringLengthMethodCallTransformer : IMethodCallTransformer
    {
        private readonly DatabaseType databaseType;

        internal DasStringLengthMethodCallTransformer(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        /// <summary>
        /// Oracle uses LENGTH and both SQL Server types use LEN; any other type throws, and so does
        /// every caller that reaches here.
        /// </summary>
        private static string GetStringLengthFunctionName(DatabaseType databaseType)
        {
            switch(databaseType)
            {
                case DatabaseType.Oracle:
                    return "LENGTH";
                case DatabaseType.SqlServer:
                case DatabaseType.LocalSqlServer:
                    return "LEN";
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(databaseType);
            }
        }

        /// <summary>
        /// Called by DasIsNullOrEmptyMethodCallTransformer; for SQL Server it builds LEN(x) = 0,
        /// with an int-typed function node compared to a literal 0.
        /// </summary>
        internal static Expression GetIsZeroLengthExpression(Expression argument, DatabaseType databaseType)
        {
            return Expression.Equal(
                new SqlFunctionExpression(typeof(int), GetStringLengthFunctionName(databaseType), argument),
                new SqlLiteralExpression(0));
        }

        #region IMethodCallTransformer Members

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
            // Zero arguments are required; the string is taken from the receiver and the result
            // keeps the call's own return type.
            MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 0);

            return new SqlFunctionExpression(methodCallExpression.Type, GetStringLengthFunctionName(databaseType), methodCallExpression.Object);
        }

        #endregion
    }
}
