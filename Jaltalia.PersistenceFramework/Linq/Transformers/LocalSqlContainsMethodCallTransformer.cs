/*
 * Builds a case-insensitive LIKE-style match for the local SQL variant of the base transformer.
 * The searched argument is upper-cased in the query and the search text is upper-cased here, after
 * each double-quoted term in the text has been turned into a '%term%' fragment; both then go to
 * DasSqlLikeExpression.Create.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Jaltalia.PersistenceFramework.Linq.StatementModel;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class LocalSqlContainsMethodCallTransformer : SqlContainsMethodCallTransformerBase
    {
        /// <summary>
        /// Captures the word characters inside each double-quoted term and allows one '%' before
        /// the closing quote; that '%' lies outside the Content group.
        /// </summary>
        private static readonly Regex extractContent = new Regex("\"(?'Content'\\w*)\\%?\"", RegexOptions.Compiled);

        internal override Char WildcardCharacter => '%';

        internal override Expression CreateResult(MethodCallExpression methodCallExpression, ConstantExpression searchCondition)
        {
            Expression expression = methodCallExpression.Arguments[0];
            MethodCallExpression method = expression as MethodCallExpression;
            // Prevents a second ToUpper wrapper; any method named ToUpper counts, whatever type
            // declares it.
            if (method == null || method.Method.Name != "ToUpper")
            {
                // The parameterless ToUpper makes the searched side upper case to match the
                // upper-cased text below.
                expression = Expression.Call(expression, "ToUpper", null);
            }
            // A null condition or a constant that is not a string skips the rewriting and is
            // passed on unchanged.
            string content = searchCondition?.Value as string;
            if (content != null)
            {
                var matches = extractContent.Matches(content);
                if (matches.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (Match extractedContent in matches.OfType<Match>())
                    {
                        string value = extractedContent.Groups["Content"].Value;
                        // Content holds only word characters, so both checks add '%': "ab" gives
                        // %ab%, and an empty "" gives a single %, because after the prefix step
                        // the last character is already '%'.
                        if (value.Length == 0 || value[0] != '%')
                        {
                            value = $"%{value}";
                        }
                        if (value[value.Length - 1] != '%')
                        {
                            value = $"{value}%";
                        }

                        // Terms are appended without a separator, so "a" "b" becomes %a%%b%.
                        builder.Append(value);
                    }
                    content = builder.ToString();
                }

                // Runs whether or not any terms matched, and uses the current culture, so the
                // upper-cased text can vary between cultures.
                content = content.ToUpper(CultureInfo.CurrentCulture);
                searchCondition = Expression.Constant(content);
            }
            return DasSqlLikeExpression.Create(expression, searchCondition, "%", "%", false, false, false);
        }

        internal override string EscapeSearchCondition(string searchCondition)
        {
            // The text is returned unchanged, with no characters escaped.
            return searchCondition;
        }
    }
}
