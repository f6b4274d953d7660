/*
 * Rewrites string.IsNullOrEmpty and the StringExtensions overload into a SQL test of the form x IS
 * NULL OR length(x) = 0. The zero-length half comes from DasStringLengthMethodCallTransformer, so
 * the length function and the database types that work follow that class.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasIsNullOrEmptyMethodCallTransformer : IMethodCallTransformer
    {
        internal static IEnumerable<MethodInfo> SupportedMethods { get; } = new[]
        {
            MethodCallTransformerUtility.GetStaticMethod(typeof (string), "IsNullOrEmpty", typeof (string)),
            MethodCallTransformerUtility.GetStaticMethod(typeof (StringExtensions), "IsNullOrEmpty", typeof (string))
        };

        /// <summary>
        /// Only chooses the length function; a type that class does not handle makes
        /// GetIsZeroLengthExpression throw at transform time.
        /// </summary>
        private readonly DatabaseType databaseType;

        internal DasIsNullOrEmptyMethodCallTransformer(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        #region IMethodCallTransformer Members

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);
            MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1);

            Expression expression = methodCallExpression.Arguments[0];

            // Both halves are needed because in SQL the length of NULL is NULL, and NULL = 0 is
            // not true, so a NULL value would otherwise fail the test.
            return
                Expression.OrElse(
                    new SqlIsNullExpression(expression),
                    DasStringLengthMethodCallTransformer.GetIsZeroLengthExpression(expression, databaseType));
        }

        #endregion
    }
}
