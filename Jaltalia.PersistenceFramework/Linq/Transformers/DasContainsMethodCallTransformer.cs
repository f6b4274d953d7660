/*
 * Rewrites string Contains calls, both the instance method and the static StringExtensions
 * overload, into a LIKE-style expression built by DasSqlLikeExpression.Create with '%' before and
 * after the searched value. The one flag given to the constructor is forwarded unchanged to that
 * factory on every call.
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
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasContainsMethodCallTransformer : IMethodCallTransformer
    {
        internal static MethodInfo[] SupportedMethods { get; } = new[]
        {
            MethodCallTransformerUtility.GetInstanceMethod(typeof(string), "Contains", typeof(string)),
            MethodCallTransformerUtility.GetStaticMethod(typeof(StringExtensions), "Contains", typeof(string), typeof(string), typeof(StringComparison)),
        };

        /// <summary>
        /// Fixed at construction; it is the only flag passed to Create that varies between
        /// instances.
        /// </summary>
        private readonly bool isSimpleRegexSupported;

        internal DasContainsMethodCallTransformer(bool isSimpleRegexSupported)
        {
            this.isSimpleRegexSupported = isSimpleRegexSupported;
        }

        #region IMethodCallTransformer Members

        Expression IMethodCallTransformer.Transform(MethodCallExpression methodCallExpression)
        {
            Check.Argument(methodCallExpression, nameof(methodCallExpression));

            Expression expression;
            // A receiver marks string.Contains: the receiver is the text searched and argument 0
            // is the value looked for.
            Expression searchExpression = methodCallExpression.Object;
            if (searchExpression != null)
            {
                expression = methodCallExpression.Arguments[0];
            }
            else
            {
                //extension method StringExtensions.Contains
                searchExpression = methodCallExpression.Arguments[0];
                // The third argument, the StringComparison, is not read, so the comparison mode
                // does not change the resulting expression.
                expression = methodCallExpression.Arguments[1];
            }

            // The same '%' is passed as prefix and suffix, whereas the StartsWith transformer
            // passes an empty prefix.
            return DasSqlLikeExpression.Create(searchExpression, expression, "%", "%", false, isSimpleRegexSupported, true);
        }

        #endregion
    }
}
