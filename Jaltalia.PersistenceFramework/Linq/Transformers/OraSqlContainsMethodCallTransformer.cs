/*
 * Gives the SqlContains translation its database specifics. The result is CONTAINS(column,
 * condition) > 0, and % is the wildcard. Escaping puts a backslash before every character that is
 * not a letter, digit, space or %.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System.Linq;
  using System.Linq.Expressions;
  using System.Text;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class OraSqlContainsMethodCallTransformer : SqlContainsMethodCallTransformerBase
  {
    private const char oracleWildcardCharacter = '%';

    internal override char WildcardCharacter => oracleWildcardCharacter;

    internal override Expression CreateResult(MethodCallExpression methodCallExpression, ConstantExpression searchCondition)
    {
      return
        Expression.GreaterThan(
          new SqlFunctionExpression(
              typeof(int),
              "CONTAINS",
              methodCallExpression.Arguments[0],
              searchCondition),
          new SqlLiteralExpression(0));
    }

    internal override string EscapeSearchCondition(string searchCondition)
    {
      return EscapeSearchConditionCore(searchCondition);
    }

    /// <summary>
    /// Returns the input unchanged when nothing needs escaping; otherwise each special character is
    /// preceded by a backslash. Example: "a-b" becomes "a\-b". The length + 5 capacity is only a
    /// starting size.
    /// </summary>
    internal static string EscapeSearchConditionCore(string searchCondition)
    {
      static bool IsValidCharacter(char m) => char.IsLetterOrDigit(m) || m == ' ' || m == oracleWildcardCharacter;

      if (searchCondition.All(IsValidCharacter))
      {
        return searchCondition;
      }

      var builder = new StringBuilder(searchCondition.Length + 5);

      foreach (var c in searchCondition)
      {
        if (!IsValidCharacter(c))
        {
          builder.Append('\\');
        }

        builder.Append(c);
      }

      return builder.ToString();
    }
  }
}
