/*
 * Method-call transformer that translates nothing: Transform always throws the
 * unsupported-function error naming the method's declaring type and name. The static NotSupported
 * builds that error and is also called by other transformers for method names they do not handle.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System;
  using System.Linq.Expressions;
  using Jaltalia.Diagnostics;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlPreparation;

  internal sealed class ThrowingMethodCallTransformer : IMethodCallTransformer
  {
    /// <summary>
    /// When the declaring type is null, the short name of the expression's type is used instead.
    /// </summary>
    internal static Exception NotSupported(Type type, string method, Expression expression) =>
      ExceptionBuilder.NotSupported(
        LinqErrors.UnsupportedFunction,
        TypeDisplayHelper.GetShortTypeName(type ?? expression.Type), method, expression);

    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      Check.Argument<MethodCallExpression>(methodCallExpression, nameof(methodCallExpression));

      throw
        NotSupported(
          methodCallExpression.Method.DeclaringType,
          methodCallExpression.Method.Name,
          methodCallExpression);
    }
  }
}
