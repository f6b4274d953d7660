/*
 * Shared translation of the static LinqExtensions.SqlContains calls into full-text search
 * conditions, leaving database specifics to subclasses through WildcardCharacter, CreateResult and
 * EscapeSearchCondition. Transform reads a constant search text and the options, then may escape
 * the text and may rewrite it into quoted terms joined by a near operator. It hands the final
 * constant to CreateResult, and a null or empty search text is passed on unchanged.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Text.RegularExpressions;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal abstract class SqlContainsMethodCallTransformerBase : IMethodCallTransformer
  {
    /// <summary>
    /// Separator array for Split; the const it uses is fixed at compile time, so declaration order
    /// does not matter.
    /// </summary>
    private static readonly char[] replaceCharacters = { ReplaceCharacter };
    private const char ReplaceCharacter = ',';
    private const string ReplaceString = ",";
    /// <summary>
    /// Produces near((terms), distance), for example near(("red","car"), 1).
    /// </summary>
    private const string NearOperator = "near(({0}), {1})";
    /// <summary>
    /// Each term is wrapped in double quotes and followed by the wildcard only when
    /// AppendWildcardCharacter is set.
    /// </summary>
    private const string itemFormat = "\"{0}{1}\"";
    /// <summary>
    /// Matches runs of two or more separators so they can be collapsed into one.
    /// </summary>
    private static readonly Regex replaceMultipleReplaceCharacters = new Regex($@"{ReplaceCharacter}{{2,}}", RegexOptions.Compiled);
    /// <summary>
    /// Index 3, an int, is read as the distance offset only when ReplaceSpecialCharacters is set.
    /// </summary>
    private static readonly int[] allowedArgumentCounts = { 3, 4 };

    /// <summary>
    /// Every public static LinqExtensions method named SqlContains, gathered once by reflection at
    /// type initialization; ToList fixes the result so the query is not run again.
    /// </summary>
    internal static IEnumerable<MethodInfo> SupportedMethods { get; } =
      typeof(LinqExtensions)
      .GetMethods(BindingFlags.Public | BindingFlags.Static)
      .Where(method => method.Name == nameof(LinqExtensions.SqlContains)).ToList();

    internal abstract char WildcardCharacter { get; }

    internal abstract Expression CreateResult(MethodCallExpression methodCallExpression, ConstantExpression searchCondition);

    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);
      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, allowedArgumentCounts);

      var searchExpression = methodCallExpression.Arguments[1] as ConstantExpression;
      if (searchExpression != null)
      {
        var originalSearchCondition = LinqQueryHelper.GetConstantValue<string>(searchExpression);
        var options = LinqQueryHelper.GetParameterValue<SqlContainsOptions>(methodCallExpression, 2);

        if (!originalSearchCondition.IsNullOrEmpty())
        {
          var searchCondition = originalSearchCondition;

          // Escaping runs before revision. ReviseSearchCondition checks the same flag and then
          // only turns spaces into separators, instead of replacing every non-letter-or-digit,
          // which would also replace the escape backslashes.
          if (options.HasFlag(SqlContainsOptions.EscapeSpecialCharacters))
          {
            searchCondition = EscapeSearchCondition(searchCondition);
          }

          if (options.HasFlag(SqlContainsOptions.ReplaceSpecialCharacters))
          {
            searchCondition = ReviseSearchCondition(searchCondition, WildcardCharacter, options, LinqQueryHelper.GetParameterValue<int>(methodCallExpression, 3));
          }

          // A new constant is made only when the text changed; otherwise the original expression
          // is kept.
          if (searchCondition != originalSearchCondition)
          {
            searchExpression = Expression.Constant(searchCondition);
          }
        }
      }

      return CreateResult(methodCallExpression, searchExpression);
    }

    /// <summary>
    /// The base version throws NotSupportedException, so EscapeSpecialCharacters works only with a
    /// subclass that overrides it.
    /// </summary>
    internal virtual string EscapeSearchCondition(string searchCondition)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Example with both flags set, no appended wildcard and offset 0: "red car" is unchanged by
    /// escaping, becomes "red,car", has one separator, and its quoted terms give
    /// near(("red","car"), 1).
    /// </summary>
    internal static string ReviseSearchCondition(string searchCondition, char wildcardCharacter, SqlContainsOptions options, int distanceOffset)
    {
      bool IsAllowedSearchConditionCharacter(char c) => c == ReplaceCharacter || c == wildcardCharacter;
      string FormatItem(string item) => StringExtensions.FormatWith(itemFormat, item, options.HasFlag(SqlContainsOptions.AppendWildcardCharacter) ? wildcardCharacter : default(char?));
      var revisedSearchCondition =
        options.HasFlag(SqlContainsOptions.EscapeSpecialCharacters)
        ? searchCondition.Replace(' ', ReplaceCharacter)
        : ReviseSearchConditionCore(searchCondition, wildcardCharacter);

      if (revisedSearchCondition.All(IsAllowedSearchConditionCharacter))
      {
        // The search condition only contains characters that were replaced. Throwing
        // the exception instead of letting SQL throw the exception based on its own validation
        // better documents the exceptions that the SqlContains method may throw.
        throw new ArgumentOutOfRangeException(nameof(searchCondition), LinqErrors.InvalidSearchTermForContains.FormatWith(searchCondition));
      }

      // The separator count plus distanceOffset becomes the near distance.
      var replaceCount = revisedSearchCondition.Count(c => c == ReplaceCharacter);

      // No separator means a single term, returned quoted and without near, for example "red", or
      // "red%" with AppendWildcardCharacter.
      if (replaceCount <= 0)
      {
        return FormatItem(revisedSearchCondition);
      }

      revisedSearchCondition = revisedSearchCondition.Split(replaceCharacters).ToString(FormatItem, ReplaceCharacter);

      return NearOperator.FormatWith(revisedSearchCondition, replaceCount + distanceOffset);
    }

    /// <summary>
    /// Collapses separator runs to one and strips a separator at either end, so leading, trailing
    /// or repeated non-word characters leave no empty terms. Example after replacement:
    /// ",,red,,car," collapses to ",red,car," and loses both ends, giving "red,car". Strings of
    /// length 0 or 1 return as they are, so a lone "," reaches the all-separator check and throws
    /// there.
    /// </summary>
    private static string ReviseSearchConditionCore(string searchCondition, char wildcardCharacter)
    {
      var revisedSearchCondition = searchCondition.Replace(c => char.IsLetterOrDigit(c) || c == wildcardCharacter, ReplaceCharacter);
      revisedSearchCondition = replaceMultipleReplaceCharacters.Replace(revisedSearchCondition, ReplaceString);

      if (revisedSearchCondition.Length <= 1)
      {
        return revisedSearchCondition;
      }

      if (revisedSearchCondition[0] == ReplaceCharacter && revisedSearchCondition[revisedSearchCondition.Length - 1] == ReplaceCharacter)
      {
        return revisedSearchCondition.Substring(1, revisedSearchCondition.Length - 2);
      }

      if (revisedSearchCondition[0] == ReplaceCharacter)
      {
        return revisedSearchCondition.Substring(1);
      }

      if (revisedSearchCondition[revisedSearchCondition.Length - 1] == ReplaceCharacter)
      {
        return revisedSearchCondition.Substring(0, revisedSearchCondition.Length - 1);
      }

      return revisedSearchCondition;
    }
  }
}
