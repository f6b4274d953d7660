/*
 * Translates reads of DateTime.Date into SQL that drops the time part, choosing the SQL form from
 * the database type given at construction. Oracle gets a TRUNC call and both SQL Server types get
 * a CAST to DATE; Transform picks the private builder and passes it the DateTime the getter was
 * called on.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.Data.Interfaces;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasGetDateMethodCallTransformer : IMethodCallTransformer
    {
        /// <summary>
        /// The property is matched through its getter method, get_Date.
        /// </summary>
        internal static readonly MethodInfo SupportedMethod = typeof(DateTime).GetMethod("get_Date");

        private readonly DatabaseType databaseType;

        internal DasGetDateMethodCallTransformer(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        private static Expression TransformToSqlServer(Expression argument)
        {
            // DATE is inserted as raw text, so the tree reads CAST(x AS DATE), with x the DateTime
            // whose date part is wanted.
            return new SqlFunctionExpression(typeof(DateTime), "CAST", new SqlBinaryOperatorExpression(typeof(DateTime), "AS", argument, new SqlCustomTextExpression("DATE", typeof(DateTime))));
        }

        private static Expression TransformToOracle(Expression argument)
        {
            // TRUNC with a single argument moves an Oracle date to midnight of the same day.
            return new SqlFunctionExpression(typeof(DateTime), "TRUNC", argument);
        }

        #region IMethodCallTransformer Members

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
            // For a property getter the value sits in Object, not in Arguments.
            Expression argument = methodCallExpression.Object;

            // Database types other than Oracle, SqlServer and LocalSqlServer throw rather than
            // produce SQL.
            switch(databaseType)
            {
                case DatabaseType.Oracle:
                    return TransformToOracle(argument);
                case DatabaseType.SqlServer:
                case DatabaseType.LocalSqlServer:
                    return TransformToSqlServer(argument);
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(this.databaseType);
            }
        }

        #endregion
    }
}
