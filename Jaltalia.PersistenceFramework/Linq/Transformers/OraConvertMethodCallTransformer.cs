/*
 * Maps a single-argument static conversion call onto Oracle conversion functions. The checks run
 * in a fixed order. A target type equal to the source type returns the value unchanged. A string
 * target becomes TO_CHAR and a DateTime target becomes TO_DATE. Any other target becomes
 * TO_NUMBER, unless the target is bool or the source is DateTime. Those remaining pairs raise a
 * not-supported error.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	using System;
	using System.Linq.Expressions;

	using Jaltalia.Diagnostics;
	using Jaltalia.PersistenceFramework.Internal;
	using Remotion.Linq.SqlBackend.SqlPreparation;
	using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
	using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

	internal sealed class OraConvertMethodCallTransformer : IMethodCallTransformer
	{
		public Expression Transform(MethodCallExpression methodCallExpression)
		{
			Check.Argument(methodCallExpression, "methodCallExpression");

			// Instance calls and calls with any other argument count are rejected before
			// Arguments[0] is read.
			if (methodCallExpression.Arguments.Count != 1 || methodCallExpression.Object != null)
			{
				throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
			}

			var valueExpression = methodCallExpression.Arguments[0];
			var convertToType = methodCallExpression.Type;

			if (convertToType == valueExpression.Type)
			{
				return valueExpression;
			}

			if (convertToType == typeof(string))
			{
				return new SqlFunctionExpression(typeof(string), "TO_CHAR", valueExpression);
			}

			if (convertToType == typeof(DateTime))
			{
				return new SqlFunctionExpression(typeof(DateTime), "TO_DATE", valueExpression);
			}

			// Reached only for targets other than string and DateTime. Converting a string to int
			// gives TO_NUMBER. A bool target, or a DateTime source with a numeric target, falls
			// through to the error.
			if (convertToType != typeof(bool) && valueExpression.Type != typeof(DateTime))
			{
				return new SqlFunctionExpression(convertToType, "TO_NUMBER", valueExpression);
			}

			throw ExceptionBuilder.NotSupported(LinqErrors.UnsupportedConversion, TypeDisplayHelper.GetShortTypeName(convertToType), TypeDisplayHelper.GetShortTypeName(valueExpression.Type));
		}
	}
}
