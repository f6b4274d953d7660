// Stands in for Remotion.Linq.SqlBackend's default method call transformers (SqlPreparation.MethodCallTransformers namespace): string, date and conversion methods in T-SQL.
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers
{
  public static class MethodCallTransformerUtility
  {
    public static MethodInfo GetInstanceMethod (Type type, string name, params Type[] arguments)
      => type.GetMethod (name, BindingFlags.Public | BindingFlags.Instance, null, arguments, null) ?? throw new MissingMethodException (type.Name, name);

    public static MethodInfo GetStaticMethod (Type type, string name, params Type[] arguments)
      => type.GetMethod (name, BindingFlags.Public | BindingFlags.Static, null, arguments, null) ?? throw new MissingMethodException (type.Name, name);

    public static void CheckArgumentCount (MethodCallExpression expression, params int[] allowedArgumentCounts)
    {
      if (!allowedArgumentCounts.Contains (expression.Arguments.Count))
        throw new NotSupportedException ($"{expression.Method.Name} function with {expression.Arguments.Count} arguments is not supported. Expression: '{expression}'");
    }

    public static void CheckInstanceMethod (MethodCallExpression expression)
    {
      if (expression.Object == null) throw new NotSupportedException ($"Method {expression.Method.Name} is only supported as an instance method. Expression: '{expression}'");
    }

    public static void CheckStaticMethod (MethodCallExpression expression)
    {
      if (expression.Object != null) throw new NotSupportedException ($"Method {expression.Method.Name} is only supported as a static method. Expression: '{expression}'");
    }

    internal static IEnumerable<MethodInfo> Methods (Type type, params string[] names)
      => type.GetMethods (BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where (m => names.Contains (m.Name) && !m.IsGenericMethodDefinition);

    internal static Expression Literal (int value) => new SqlLiteralExpression (value);
    internal static Expression Len (Expression e) => new SqlFunctionExpression (typeof (int), "LEN", e);

    /// <summary>A LIKE pattern from a search text: a constant is escaped in place, anything else through REPLACE.</summary>
    internal static Expression Like (Expression searched, Expression search, string prefix, string suffix)
    {
      if (search is ConstantExpression c)
      {
        if (c.Value == null) return Expression.Constant (false);
        var text = ((string) c.Value).Replace (@"\", @"\\").Replace ("%", @"\%").Replace ("_", @"\_").Replace ("[", @"\[");
        return new SqlLikeExpression (searched, Expression.Constant (prefix + text + suffix), new SqlLiteralExpression (@"\"));
      }
      Expression escaped = search;
      foreach (var s in new[] { @"\", "%", "_", "[" })
        escaped = new SqlFunctionExpression (typeof (string), "REPLACE", escaped, new SqlLiteralExpression (s), new SqlLiteralExpression (@"\" + s));
      if (prefix.Length > 0) escaped = new SqlBinaryOperatorExpression (typeof (string), "+", new SqlLiteralExpression (prefix), escaped);
      if (suffix.Length > 0) escaped = new SqlBinaryOperatorExpression (typeof (string), "+", escaped, new SqlLiteralExpression (suffix));
      return new SqlLikeExpression (searched, escaped, new SqlLiteralExpression (@"\"));
    }
  }

  /// <summary>Method call transformers written as a function.</summary>
  public abstract class MethodCallTransformerBase : IMethodCallTransformer
  {
    public abstract Expression Transform (MethodCallExpression methodCallExpression);
  }

  /// <summary>text LIKE pattern: LinqExtensions.SqlLike and similar methods taking (text, pattern).</summary>
  public class LikeMethodCallTransformer : MethodCallTransformerBase
  {
    public override Expression Transform (MethodCallExpression e)
    {
      MethodCallTransformerUtility.CheckArgumentCount (e, 2);
      return new SqlLikeExpression (e.Object ?? e.Arguments[0], e.Object != null ? e.Arguments[0] : e.Arguments[1], new SqlLiteralExpression (@"\"));
    }
  }

  public class ContainsMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = { MethodCallTransformerUtility.GetInstanceMethod (typeof (string), "Contains", typeof (string)) };
    /// <summary>
    /// Unlike re-linq's Contains transformer, which checks the argument count, that the call is an
    /// instance call and that the expression is not null before building the LIKE, this stub passes
    /// the call straight to Like without any of these checks.
    /// </summary>
    public override Expression Transform (MethodCallExpression e) => MethodCallTransformerUtility.Like (e.Object, e.Arguments[0], "%", "%");
  }

  public class StartsWithMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "StartsWith").ToArray();
    /// <summary>
    /// As with Contains, this stub skips the argument-count and instance-method checks that
    /// re-linq's StartsWith transformer makes. Only the first argument is read, so any extra
    /// arguments on other overloads, such as a comparison type, are ignored here.
    /// </summary>
    public override Expression Transform (MethodCallExpression e) => MethodCallTransformerUtility.Like (e.Object, e.Arguments[0], "", "%");
  }

  public class EndsWithMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "EndsWith").ToArray();
    /// <summary>
    /// This stub skips the same argument-count and instance-method checks that re-linq's EndsWith
    /// transformer makes, and it ignores any arguments after the first.
    /// </summary>
    public override Expression Transform (MethodCallExpression e) => MethodCallTransformerUtility.Like (e.Object, e.Arguments[0], "%", "");
  }

  /// <summary>string.Length as LEN(text).</summary>
  public class StringLengthMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = { typeof (string).GetProperty ("Length").GetGetMethod() };
    public override Expression Transform (MethodCallExpression e) => MethodCallTransformerUtility.Len (e.Object);
  }

  /// <summary>Methods that map to one SQL function of the same arguments (UPPER, LOWER, REPLACE, trimming).</summary>
  public class FunctionMethodCallTransformer : MethodCallTransformerBase
  {
    readonly string functionName;
    public FunctionMethodCallTransformer (string functionName) { this.functionName = functionName; }

    public override Expression Transform (MethodCallExpression e)
    {
      var args = (e.Object != null ? new[] { e.Object } : new Expression[0]).Concat (e.Arguments.Where (a => a.Type != typeof (System.Globalization.CultureInfo) && a.Type != typeof (char[])));
      var call = new SqlFunctionExpression (e.Type, functionName == "TRIM" ? "RTRIM" : functionName, args.ToArray());
      return functionName == "TRIM" ? new SqlFunctionExpression (e.Type, "LTRIM", call) : call;
    }
  }

  public class IsNullOrEmptyMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = { MethodCallTransformerUtility.GetStaticMethod (typeof (string), "IsNullOrEmpty", typeof (string)) };
    public override Expression Transform (MethodCallExpression e)
      => Expression.OrElse (new SqlIsNullExpression (e.Arguments[0]), Expression.Equal (MethodCallTransformerUtility.Len (e.Arguments[0]), MethodCallTransformerUtility.Literal (0)));
  }

  /// <summary>a.Equals(b) and Equals(a, b) as a = b.</summary>
  public class EqualsMethodCallTransformer : MethodCallTransformerBase
  {
    public override Expression Transform (MethodCallExpression e)
    {
      var left = e.Object ?? e.Arguments[0];
      var right = e.Object != null ? e.Arguments[0] : e.Arguments[1];
      if (left.Type != right.Type)
      {
        left = Expression.Convert (left, typeof (object));
        right = Expression.Convert (right, typeof (object));
      }
      return Expression.Equal (left, right);
    }
  }

  /// <summary>string.Concat as text + text, values converted to text.</summary>
  public class ConcatMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = typeof (string).GetMethods().Where (m => m.Name == "Concat" && m.GetParameters().All (p => !p.ParameterType.IsGenericType)).ToArray();

    public override Expression Transform (MethodCallExpression e)
    {
      IEnumerable<Expression> items = e.Arguments;
      if (e.Arguments.Count == 1 && e.Arguments[0] is NewArrayExpression array) items = array.Expressions;
      else if (e.Arguments.Count == 1 && e.Arguments[0] is ConstantExpression c && c.Value is Array values) items = values.Cast<object>().Select (v => (Expression) Expression.Constant (v));
      return items.Select (i => i.Type == typeof (string) ? i : ToStringMethodCallTransformer.Convert (i))
          .Aggregate ((l, r) => new SqlBinaryOperatorExpression (typeof (string), "+", l, r));
    }
  }

  /// <summary>x.ToString() as CONVERT(NVARCHAR(MAX), x).</summary>
  public class ToStringMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = { typeof (object).GetMethod ("ToString", Type.EmptyTypes) };
    internal static Expression Convert (Expression e) => new SqlFunctionExpression (typeof (string), "CONVERT", new SqlCustomTextExpression ("NVARCHAR(MAX)", typeof (string)), e);
    public override Expression Transform (MethodCallExpression e)
    {
      MethodCallTransformerUtility.CheckArgumentCount (e, 0);
      return e.Object.Type == typeof (string) ? e.Object : Convert (e.Object);
    }
  }

  /// <summary>System.Convert.ToXxx(value) as CONVERT(type, value).</summary>
  public class ConvertMethodCallTransformer : MethodCallTransformerBase
  {
    static readonly Dictionary<string, string> sqlTypes = new Dictionary<string, string>
    {
      { "ToString", "NVARCHAR(MAX)" }, { "ToBoolean", "BIT" }, { "ToInt64", "BIGINT" }, { "ToDateTime", "DATETIME" }, { "ToDouble", "FLOAT" },
      { "ToInt32", "INT" }, { "ToDecimal", "DECIMAL" }, { "ToChar", "NVARCHAR(1)" }, { "ToByte", "TINYINT" }, { "ToInt16", "SMALLINT" }, { "ToSingle", "REAL" }
    };

    public static readonly MethodInfo[] SupportedMethods = typeof (Convert).GetMethods (BindingFlags.Public | BindingFlags.Static)
        .Where (m => sqlTypes.ContainsKey (m.Name) && m.GetParameters().Length == 1).ToArray();

    public override Expression Transform (MethodCallExpression e)
      => new SqlFunctionExpression (e.Type, "CONVERT", new SqlCustomTextExpression (sqlTypes[e.Method.Name], e.Type), e.Arguments[0]);
  }

  /// <summary>Substring(start[, length]) as SUBSTRING(text, start + 1, length).</summary>
  public class SubstringMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "Substring").ToArray();
    public override Expression Transform (MethodCallExpression e)
      => new SqlFunctionExpression (e.Type, "SUBSTRING", e.Object, Expression.Add (e.Arguments[0], MethodCallTransformerUtility.Literal (1)),
          e.Arguments.Count > 1 ? e.Arguments[1] : MethodCallTransformerUtility.Len (e.Object));
  }

  /// <summary>IndexOf(value[, start[, count]]) through CHARINDEX, zero-based, 0 for an empty search text.</summary>
  public class IndexOfMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "IndexOf")
        .Where (m => m.GetParameters()[0].ParameterType == typeof (string) && m.GetParameters().Skip (1).All (p => p.ParameterType == typeof (int))).ToArray();

    public override Expression Transform (MethodCallExpression e)
    {
      var one = MethodCallTransformerUtility.Literal (1);
      var text = e.Arguments.Count == 3 ? new SqlFunctionExpression (typeof (string), "SUBSTRING", e.Object, one, Expression.Add (e.Arguments[1], e.Arguments[2])) : e.Object;
      var start = e.Arguments.Count > 1 ? e.Arguments[1] : MethodCallTransformerUtility.Literal (0);
      var position = new SqlFunctionExpression (typeof (int), "CHARINDEX", e.Arguments[0], text, Expression.Add (start, one));
      return Expression.Condition (Expression.Equal (MethodCallTransformerUtility.Len (e.Arguments[0]), MethodCallTransformerUtility.Literal (0)), start, Expression.Subtract (position, one));
    }
  }

  /// <summary>Insert(index, value) as STUFF(text, index + 1, 0, value).</summary>
  public class InsertMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "Insert").ToArray();
    public override Expression Transform (MethodCallExpression e)
      => new SqlFunctionExpression (e.Type, "STUFF", e.Object, Expression.Add (e.Arguments[0], MethodCallTransformerUtility.Literal (1)), MethodCallTransformerUtility.Literal (0), e.Arguments[1]);
  }

  /// <summary>Remove(start[, count]) as STUFF(text, start + 1, count, '').</summary>
  public class RemoveMethodCallTransformer : MethodCallTransformerBase
  {
    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (string), "Remove").ToArray();
    public override Expression Transform (MethodCallExpression e)
      => new SqlFunctionExpression (e.Type, "STUFF", e.Object, Expression.Add (e.Arguments[0], MethodCallTransformerUtility.Literal (1)),
          e.Arguments.Count > 1 ? e.Arguments[1] : MethodCallTransformerUtility.Len (e.Object), new SqlLiteralExpression (""));
  }

  /// <summary>DateTime.AddXxx(n) as DATEADD(part, n, date).</summary>
  public class DateTimeAddMethodCallTransformer : MethodCallTransformerBase
  {
    static readonly Dictionary<string, string> parts = new Dictionary<string, string>
    {
      { "AddDays", "day" }, { "AddHours", "hour" }, { "AddMinutes", "minute" }, { "AddSeconds", "second" },
      { "AddMilliseconds", "millisecond" }, { "AddMonths", "month" }, { "AddYears", "year" }, { "AddTicks", "millisecond" }, { "Add", "millisecond" }
    };

    public static readonly MethodInfo[] SupportedMethods = MethodCallTransformerUtility.Methods (typeof (DateTime), parts.Keys.ToArray()).Where (m => !m.IsStatic).ToArray();

    public override Expression Transform (MethodCallExpression e)
    {
      var value = e.Arguments[0];
      if (e.Method.Name == "Add")
      {
        if (!(value is ConstantExpression c)) throw new NotSupportedException ($"DateTime.Add is only supported with a constant time span. Expression: '{e}'");
        value = Expression.Constant ((long) ((TimeSpan) c.Value).TotalMilliseconds);
      }
      else if (e.Method.Name == "AddTicks")
        value = Expression.Divide (value, Expression.Constant (TimeSpan.TicksPerMillisecond));
      return new SqlFunctionExpression (e.Type, "DATEADD", new SqlCustomTextExpression (parts[e.Method.Name], typeof (string)), value, e.Object);
    }
  }

  /// <summary>The default registrations of the method-based registry.</summary>
  public static class DefaultMethodCallTransformers
  {
    public static void Register (MethodInfoBasedMethodCallTransformerRegistry registry)
    {
      registry.Register (ContainsMethodCallTransformer.SupportedMethods, new ContainsMethodCallTransformer());
      registry.Register (StartsWithMethodCallTransformer.SupportedMethods, new StartsWithMethodCallTransformer());
      registry.Register (EndsWithMethodCallTransformer.SupportedMethods, new EndsWithMethodCallTransformer());
      registry.Register (StringLengthMethodCallTransformer.SupportedMethods, new StringLengthMethodCallTransformer());
      registry.Register (IsNullOrEmptyMethodCallTransformer.SupportedMethods, new IsNullOrEmptyMethodCallTransformer());
      registry.Register (ConcatMethodCallTransformer.SupportedMethods, new ConcatMethodCallTransformer());
      registry.Register (ToStringMethodCallTransformer.SupportedMethods, new ToStringMethodCallTransformer());
      registry.Register (ConvertMethodCallTransformer.SupportedMethods, new ConvertMethodCallTransformer());
      registry.Register (SubstringMethodCallTransformer.SupportedMethods, new SubstringMethodCallTransformer());
      registry.Register (IndexOfMethodCallTransformer.SupportedMethods, new IndexOfMethodCallTransformer());
      registry.Register (InsertMethodCallTransformer.SupportedMethods, new InsertMethodCallTransformer());
      registry.Register (RemoveMethodCallTransformer.SupportedMethods, new RemoveMethodCallTransformer());
      registry.Register (DateTimeAddMethodCallTransformer.SupportedMethods, new DateTimeAddMethodCallTransformer());
      registry.Register (MethodCallTransformerUtility.Methods (typeof (string), "ToUpper", "ToUpperInvariant"), new FunctionMethodCallTransformer ("UPPER"));
      registry.Register (MethodCallTransformerUtility.Methods (typeof (string), "ToLower", "ToLowerInvariant"), new FunctionMethodCallTransformer ("LOWER"));
      registry.Register (MethodCallTransformerUtility.Methods (typeof (string), "Replace").Where (m => m.GetParameters()[0].ParameterType == typeof (string)), new FunctionMethodCallTransformer ("REPLACE"));
      registry.Register (new[] { typeof (string).GetMethod ("Trim", Type.EmptyTypes) }, new FunctionMethodCallTransformer ("TRIM"));
      registry.Register (new[] { typeof (string).GetMethod ("TrimStart", new[] { typeof (char[]) }) }, new FunctionMethodCallTransformer ("LTRIM"));
      registry.Register (new[] { typeof (string).GetMethod ("TrimEnd", new[] { typeof (char[]) }) }, new FunctionMethodCallTransformer ("RTRIM"));
    }
  }
}
