/*
 * Turns calls to the public static Between methods of LinqExtensions into a SQL BETWEEN predicate.
 * The tested value and the two bounds come from the call's three arguments, and the bounds are
 * joined by a nested AND operator expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class BetweenMethodCallTransformer : IMethodCallTransformer
    {
        /// <summary>
        /// Matching is by name alone, so every public static overload named Between is included;
        /// ToList runs the reflection query once.
        /// </summary>
        internal static IEnumerable<MethodInfo> SupportedMethods { get; } = typeof(LinqExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(method=>method.Name == "Between").ToList();

        #region IMethodCallTransformer Members

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);
            MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 3);

            // The inner AND node takes the first generic argument as its type, e.g. int for
            // Between<int>; a non-generic overload is typed as string.
            Type type = methodCallExpression.Method.IsGenericMethod ? methodCallExpression.Method.GetGenericArguments().First() : typeof(string);

            return new SqlBinaryOperatorExpression(
                typeof(bool),
                "BETWEEN",
                methodCallExpression.Arguments[0],
                new SqlBinaryOperatorExpression(type, "AND", methodCallExpression.Arguments[1], methodCallExpression.Arguments[2]));
        }

        #endregion
    }
}
