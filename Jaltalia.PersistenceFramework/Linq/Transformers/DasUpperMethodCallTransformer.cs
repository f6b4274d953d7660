/*
 * Rewrites a string upper-casing call in a LINQ expression into a SQL UPPER function applied to
 * the string the call was made on. All three overloads listed in SupportedMethods produce the same
 * output, and the result keeps the original call's return type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.Parsing.ExpressionVisitors;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class DasUpperMethodCallTransformer : IMethodCallTransformer
    {
        /// <summary>
        /// Culture and invariant variants map to the same UPPER call; the culture argument is not
        /// passed on.
        /// </summary>
        internal static MethodInfo[] SupportedMethods { get; } = new[]
        {
            MethodCallTransformerUtility.GetInstanceMethod(typeof (string), "ToUpper"),
            MethodCallTransformerUtility.GetInstanceMethod(typeof (string), "ToUpper", typeof (System.Globalization.CultureInfo)),
            MethodCallTransformerUtility.GetInstanceMethod(typeof (string), "ToUpperInvariant")
        };

        #region IMethodCallTransformer Members

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            Check.Argument(methodCallExpression, nameof(methodCallExpression));
            // An instance call is required because the receiver object is the only operand handed
            // to UPPER; the call's own arguments are never read.
            MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
            return new SqlFunctionExpression(methodCallExpression.Type, "UPPER", methodCallExpression.Object);
        }

        #endregion
    }
}
