/*
 * Maps calls to static methods marked with SqlMethodAttribute onto SQL function calls.
 * GetTransformer is the entry point: it reads the attribute from the called method and, for a
 * static method that returns a value, returns a nested transformer bound to the attribute's
 * function name and to that exact MethodInfo. That transformer later rewrites a matching call into
 * a SqlFunctionExpression that passes the call's arguments through unchanged.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.Data;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class AttributedMethodCallTransformerProvider : IMethodCallTransformerProvider
    {
        #region IMethodCallTransformerProvider Members

        public IMethodCallTransformer GetTransformer(MethodCallExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            MethodInfo method = expression.Method;
            // Inherit is false, so only attributes declared on the method itself count, and
            // FirstOrDefault takes the first one returned.
            var sqlMethodAttribute = method.GetCustomAttributes<SqlMethodAttribute>(false).FirstOrDefault();
            if (sqlMethodAttribute == null)
            {
                // Null signals that this provider has no transformer for a method without the
                // attribute.
                return null;
            }

            // An instance receiver is never passed into the generated function call, and a void
            // method has no value to return as SQL, so both are rejected.
            if (expression.Object != null || expression.Type == typeof(void))
            {
                throw ExceptionBuilder.InvalidOperation(LinqErrors.SqlFunctionsMustConfirmSemantics, TypeDisplayHelper.GetShortTypeName(method.DeclaringType), method.Name);
            }

            return new AttributedFunctionCallTransformer(sqlMethodAttribute.SqlFunctionName, method);
        }

        #endregion

        #region Nested type: AttributedFunctionCallTransformer

        private sealed class AttributedFunctionCallTransformer : IMethodCallTransformer
        {
            private readonly string functionName;
            private readonly MethodInfo method;

            internal AttributedFunctionCallTransformer(string functionName, MethodInfo method)
            {
                Check.Argument(functionName, nameof(functionName));
                Check.Argument(method, nameof(method));

                this.functionName = functionName;
                this.method = method;
            }

            #region IMethodCallTransformer Members

            public Expression Transform(MethodCallExpression expression)
            {
                Check.Argument(expression, nameof(expression));

                // Each instance is bound to one MethodInfo, so a call to any other method is
                // reported as an internal error.
                if (method != expression.Method)
                {
                    throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
                }

                // Arguments keep their order and the result keeps the call's return type: a call
                // M(x, y) on a method marked with function name F becomes F(x, y).
                return new SqlFunctionExpression(expression.Type, functionName, expression.Arguments.ToArray());
            }

            #endregion
        }

        #endregion
    }
}
