/*
 * Translates string Substring into SUBSTR, adding 1 to the start index because SUBSTR positions
 * are one-based while .NET indices are zero-based; an optional length is passed through unchanged.
 * Example: Substring(2, 3) becomes SUBSTR(value, 2 + 1, 3).
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System.Linq.Expressions;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class OraSubstringMethodCallTransformer : IMethodCallTransformer
  {
    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1, 2);
      // Holds the shifted start position, argument + 1, not the literal 1.
      Expression one = Expression.Add(methodCallExpression.Arguments[0], new SqlLiteralExpression(1));

      return methodCallExpression.Arguments.Count == 1
          ? new SqlFunctionExpression(methodCallExpression.Type, "SUBSTR", methodCallExpression.Object, one)
          : new SqlFunctionExpression(methodCallExpression.Type, "SUBSTR", methodCallExpression.Object, one, methodCallExpression.Arguments[1]);
    }
  }
}
