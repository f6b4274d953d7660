/*
 * Translates an instance EndsWith call with exactly one argument into a DasSqlLikeExpression. The
 * instance is the matched value, the argument is the search text, and '%' and an empty string are
 * the pattern pieces.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System.Linq.Expressions;
  using Jaltalia.PersistenceFramework.Internal;
  using Jaltalia.PersistenceFramework.Linq.StatementModel;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;

  internal sealed class OraEndsWithMethodCallTransformer : IMethodCallTransformer
  {
    Expression IMethodCallTransformer.Transform(MethodCallExpression methodCallExpression)
    {
      Check.Argument<MethodCallExpression>(methodCallExpression, nameof(methodCallExpression));

      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1);
      MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);

      // The argument-count and instance checks above reject static calls and any other argument
      // count before the expression is built.
      return DasSqlLikeExpression.Create(methodCallExpression.Object, methodCallExpression.Arguments[0], "%", "", false, false, true);
    }
  }
}
