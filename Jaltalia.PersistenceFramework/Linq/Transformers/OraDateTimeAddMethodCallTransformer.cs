/*
 * Translates DateTime Add* instance calls into date arithmetic in which a number added to a date
 * counts days. Add needs a constant TimeSpan, which is turned into its total days. AddDays adds
 * its argument directly, and smaller units are divided by their number per day. AddMonths and
 * AddYears use ADD_MONTHS, with years multiplied by 12, and any other method name throws the
 * unsupported-function error.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
  using System;
  using System.Linq.Expressions;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlPreparation;
  using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class OraDateTimeAddMethodCallTransformer : IMethodCallTransformer
  {
    public Expression Transform(MethodCallExpression methodCallExpression)
    {
      Check.Argument<MethodCallExpression>(methodCallExpression, nameof(methodCallExpression));

      MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1);
      MethodCallTransformerUtility.CheckInstanceMethod(methodCallExpression);
      var arg0 = methodCallExpression.Arguments[0];
      var obj = methodCallExpression.Object.IsNotNull();

      switch (methodCallExpression.Method.Name)
      {
        case nameof(DateTime.Add):
          ConstantExpression constantTimeSpanExpression;
          // Only a constant TimeSpan can be translated, because its TotalDays is computed here in
          // .NET; a TimeSpan coming from a column or other expression throws DateTimeAddError.
          if ((constantTimeSpanExpression = arg0 as ConstantExpression) == null)
          {
            throw ExceptionBuilder.NotSupported(LinqErrors.DateTimeAddError, methodCallExpression);
          }

          return
              AddTimeSpan(
                  ((TimeSpan)(constantTimeSpanExpression.Value.IsNotNull())),
                  obj);
        case nameof(DateTime.AddDays):
          return AddDays(arg0, obj);
        case nameof(DateTime.AddHours):
          // Divisors are units per day: 24 hours, 1440 minutes, 86400 seconds, 86,400,000
          // milliseconds. Example: AddHours(6) becomes date + 6 / 24, a quarter day.
          return AddWithDivision(arg0, 24, obj);
        case nameof(DateTime.AddMilliseconds):
          return AddWithDivision(arg0, 86400000.0, obj);
        case nameof(DateTime.AddMinutes):
          return AddWithDivision(arg0, 1440.0, obj);
        case nameof(DateTime.AddSeconds):
          return AddWithDivision(arg0, 86400.0, obj);
        case nameof(DateTime.AddTicks):
          // The tick count is converted to double before being divided by ticks per day:
          // 86,400,000 ms × 10,000 ticks per ms = 864,000,000,000.
          return AddWithDivision(Expression.Convert(arg0, typeof(double)), 86400000.0 * 10000.0, obj);
        case nameof(DateTime.AddMonths):
          return AddMonths(arg0, obj);
        case nameof(DateTime.AddYears):
          // Years are turned into months: AddYears(2) becomes ADD_MONTHS(date, 2 * 12).
          return AddMonths(Expression.Multiply(arg0, new SqlLiteralExpression(12)), obj);
        default:
          throw ThrowingMethodCallTransformer.NotSupported(
              methodCallExpression.Method.DeclaringType,
              methodCallExpression.Method.Name,
              methodCallExpression);
      }
    }

    private static Expression AddDays(Expression days, Expression dateTime)
    {
      // There is no support for date + <time>, so we're using a binary operator here
      return new SqlBinaryOperatorExpression(dateTime.Type, "+", dateTime, days);
    }

    private static Expression AddWithDivision(Expression value, double factorToDay, Expression dateTime)
    {
      return AddDays(Expression.Divide(value, new SqlLiteralExpression(factorToDay)), dateTime);
    }

    /// <summary>
    /// Example: a constant TimeSpan of 12 hours has TotalDays 0.5, which is added as a constant.
    /// </summary>
    private static Expression AddTimeSpan(TimeSpan timeSpan, Expression dateTime)
    {
      return AddDays(Expression.Constant(timeSpan.TotalDays), dateTime);
    }

    private static Expression AddMonths(Expression value, Expression dateTime)
    {
      // The result is typed DateTime whatever type the input expression has.
      return new SqlFunctionExpression(typeof(DateTime), "ADD_MONTHS", dateTime, value);
    }
  }
}
