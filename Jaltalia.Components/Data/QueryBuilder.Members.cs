using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Jaltalia.Data.Internal;

namespace Jaltalia.Data;

public sealed partial class QueryBuilder
{
    private static readonly Regex placeholderRegex = new Regex(@"\{(\d+)\}", RegexOptions.Compiled);

    /// <summary>
    /// The query text with the where clauses joined by the compare operation and the sort text. The
    /// placeholders {0}, {1} ... of each clause become parameter names numbered in the order of
    /// <see cref="Parameters"/>.
    /// </summary>
    public override string ToString()
    {
        var result = new StringBuilder(QueryText);
        var operation = FormatLiteral(CompareOperation.ToString());
        int offset = 0;
        for (int i = 0; i < clauses.Count; i++)
        {
            var clause = clauses[i];
            var first = offset;
            result.Append(i == 0 ? " " : " " + operation + " ")
                  .Append(placeholderRegex.Replace(clause.Clause, match => ":p" + (first + int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture)));
            offset += clause.parameter?.Length ?? 0;
        }

        if (!string.IsNullOrEmpty(SortText))
            result.Append(" order by ").Append(SortText);

        return result.ToString();
    }

    private string FormatLiteral(string text)
        => CompareOperationFormat switch
        {
            LiteralFormat.Uppercase => text.ToUpperInvariant(),
            LiteralFormat.Lowercase => text.ToLowerInvariant(),
            _ => text,
        };

    /// <summary>
    /// Adds "field in (...)" (or "not in") with one parameter per value, named after the prefix; the
    /// values get the parameter format (like patterns, upper case). No values match nothing for "in"
    /// and everything for "not in".
    /// </summary>
    private void DoAddInClause(string fieldName, string parameterPrefix, ParameterFormats parameterFormat, string template, object[] values)
    {
        if (values == null)
            throw new ArgumentNullException(nameof(values));

        if (values.Length == 0)
        {
            clauses.Add(new QueryParameter(template == inClause ? "1 = 0" : "1 = 1"));
            return;
        }

        int offset = clauses.Sum(clause => clause.parameter?.Length ?? 0);
        var field = parameterFormat.HasFlag(ParameterFormats.Uppercase) ? "upper(" + fieldName + ")" : fieldName;
        var names = values.Select((_, index) => ":" + parameterPrefix + (offset + index).ToString(CultureInfo.InvariantCulture));
        clauses.Add(new QueryParameter(string.Format(CultureInfo.InvariantCulture, template, field, string.Join(", ", names)),
                                       values)
        {
            ParameterFormat = parameterFormat
        });
    }

    /// <summary>
    /// A value as its clause passes it on: a bool becomes the clause's true or false value where set,
    /// a formattable value is written with the clause's format, a string gets the parameter format.
    /// </summary>
    private static object ClauseValue(QueryParameter clause, object value)
    {
        if (value is bool flag)
            value = (flag ? clause.BooleanTrueValue : clause.BooleanFalseValue) ?? value;
        if (clause.Format != null && value is IFormattable formattable)
            value = formattable.ToString(clause.Format, CultureInfo.InvariantCulture);

        return FormatValue(value, clause.ParameterFormat);
    }

    private static object FormatValue(object value, ParameterFormats parameterFormat)
    {
        if (value is not string text)
            return value;

        if (parameterFormat.HasFlag(ParameterFormats.Uppercase))
            text = text.ToUpperInvariant();
        if (parameterFormat.HasFlag(ParameterFormats.LikeDoubleSided))
            return "%" + text + "%";
        if (parameterFormat.HasFlag(ParameterFormats.LikeRightSide))
            return text + "%";

        return text;
    }
}
