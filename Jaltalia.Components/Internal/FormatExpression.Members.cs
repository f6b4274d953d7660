using System.Globalization;
using System.Web.UI;

namespace Jaltalia.Internal;

internal sealed partial class FormatExpression
{
    /// <summary>
    /// Evaluates the property path against the value and formats the result; "{0}" stands for the value itself.
    /// </summary>
    public string Evaluate(object value)
    {
        if (isInvalidExpression)
            throw new FormatException(Expression);

        object? result = Expression == "0" ? value : DataBinder.Eval(value, Expression);
        return string.IsNullOrEmpty(Format)
            ? result?.ToString() ?? string.Empty
            : string.Format(CultureInfo.CurrentCulture, "{0:" + Format + "}", result);
    }
}
