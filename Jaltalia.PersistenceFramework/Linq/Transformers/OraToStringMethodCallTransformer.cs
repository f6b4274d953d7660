/*
 * Translates a parameterless instance ToString call into TO_CHAR on the instance, typed as string;
 * the argument-count check rejects calls with arguments, such as a format string.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System.Linq.Expressions;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class OraToStringMethodCallTransformer : IMethodCallTransformer
  {
    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 0);

      return new SqlFunctionExpression(typeof(string), "TO_CHAR", methodCallExpression.Object);
    }
  }
}
