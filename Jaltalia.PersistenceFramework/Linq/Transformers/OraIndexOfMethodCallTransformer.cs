/*
 * Translates string IndexOf with one to three arguments into INSTR and subtracts 1 to turn its
 * one-based position into a zero-based index, so a miss (INSTR 0) gives -1. A condition returns
 * the start index instead when the search string has length zero, as .NET does for an empty value.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System.Linq.Expressions;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class OraIndexOfMethodCallTransformer : IMethodCallTransformer
  {
    private static Expression SqlLength(Expression expression)
    {
      return new SqlFunctionExpression(typeof(int), "LENGTH", expression);
    }

    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1, 2, 3);
      Expression zero = new SqlLiteralExpression(0);
      Expression one = new SqlLiteralExpression(1);
      Expression sqlLength = SqlLength(methodCallExpression.Arguments[0]);
      Expression expression = Expression.Equal(sqlLength, zero);
      Expression value = methodCallExpression.Object;
      Expression start = zero;
      Expression positionExpression;
      if (methodCallExpression.Arguments.Count == 1)
      {
        positionExpression = new SqlFunctionExpression(methodCallExpression.Type, "INSTR", value, methodCallExpression.Arguments[0]);
      }
      else
      {
        start = methodCallExpression.Arguments[1];
        // With a start index, the empty-search shortcut also needs start to be below the string
        // length; otherwise INSTR runs. INSTR positions are one-based, so start + 1 is the search
        // start. Example: IndexOf("b", 2) on "abcb" searches from position 3, INSTR returns 4, and
        // the result is 3.
        expression = Expression.AndAlso(expression, Expression.LessThan(start, SqlLength(value)));
        Expression searchStart = Expression.Add(start, one);
        if (methodCallExpression.Arguments.Count == 3)
        {
          // With a count, the string is first cut to its first start + count characters, so a
          // match past that window is not found.
          value = new SqlFunctionExpression(typeof(string), "SUBSTR", value, one, Expression.Add(methodCallExpression.Arguments[1], methodCallExpression.Arguments[2]));
        }

        positionExpression = new SqlFunctionExpression(methodCallExpression.Type, "INSTR", value, methodCallExpression.Arguments[0], searchStart);
      }

      Expression zeroBasedPosition = Expression.Subtract(positionExpression, one);

      return Expression.Condition(expression, start, zeroBasedPosition);
    }
  }
}
