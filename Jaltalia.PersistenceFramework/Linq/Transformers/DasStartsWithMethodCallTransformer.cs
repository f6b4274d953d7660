/*
 * Rewrites string.StartsWith calls into a LIKE-style expression by passing the receiver and the
 * searched value to DasSqlLikeExpression.Create with an empty prefix and a '%' suffix. Three
 * overloads are accepted, but only their first argument is used.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasStartsWithMethodCallTransformer : IMethodCallTransformer
    {
        /// <summary>
        /// The overloads taking a StringComparison, or an ignore-case flag with a culture, are
        /// listed too, but Transform never reads those extra arguments.
        /// </summary>
        internal static MethodInfo[] SupportedMethods { get; } = new[]
        {
            MethodCallTransformerUtility.GetInstanceMethod(typeof(string), "StartsWith", typeof(string)),
            MethodCallTransformerUtility.GetInstanceMethod(typeof(string), "StartsWith", typeof(string), typeof(StringComparison)),
            MethodCallTransformerUtility.GetInstanceMethod(typeof(string), "StartsWith", typeof(string), typeof(bool), typeof(System.Globalization.CultureInfo))
        };

        #region IMethodCallTransformer Members

        Expression IMethodCallTransformer.Transform(MethodCallExpression methodCallExpression)
        {
            Check.Argument(methodCallExpression, nameof(methodCallExpression));

            MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
            // One, two or three arguments cover the three listed overloads.
            MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1, 2, 3);

            // With no prefix and a '%' suffix the value is anchored at the start, so
            // s.StartsWith("ab") matches like 'ab%'; the flag that Contains takes from its
            // constructor is always false here.
            return DasSqlLikeExpression.Create(methodCallExpression.Object, methodCallExpression.Arguments[0], "", "%", false, false, true);
        }

        #endregion
    }
}
