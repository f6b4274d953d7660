/*
 * Builds Oracle string concatenation from a concat call. The items to join come either from a
 * single array argument or from the separate arguments. Any item that is not a string is wrapped
 * in TO_CHAR, and the items are folded left into nested || operators. For example, Concat("a", 1,
 * "b") becomes ("a" || TO_CHAR(1)) || "b". A single item is returned as it is, and an empty item
 * list makes Aggregate throw.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;

	using Jaltalia.PersistenceFramework.Internal;
	using Remotion.Linq.SqlBackend.SqlPreparation;
	using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
	using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

	internal sealed class OraConcatMethodCallTransformer : IMethodCallTransformer
	{
		public Expression Transform(MethodCallExpression methodCallExpression)
		{
			Check.Argument(methodCallExpression, "methodCallExpression");

			return GetConcatenatedItems(methodCallExpression)
				.Select(item =>
				{
					if (item.Type != typeof(string))
					{
						return (Expression)new SqlFunctionExpression(typeof(string), "TO_CHAR", item);
					}

					return item;
				})
				.Aggregate((left, right) => new SqlBinaryOperatorExpression(typeof(string), "||", left, right));
		}

		/// <summary>Gets all expressions that are concatenated in the <paramref name="expression" />.</summary>
		/// <param name="expression">The expression.</param>
		/// <returns>The concatenated expressions.</returns>
		private static IEnumerable<Expression> GetConcatenatedItems(MethodCallExpression expression)
		{
			// A single array-typed argument marks the params-array form, whose items sit inside
			// that array rather than in Arguments.
			if (expression.Arguments.Count == 1 && expression.Arguments[0].Type.IsArray)
			{
				var arrayExpression = expression.Arguments[0];

				if (arrayExpression is NewArrayExpression expRes)
				{
					return expRes.Expressions;
				}

				// Each element becomes its own constant, typed by the element's runtime type. A
				// string element therefore stays a string, while an int element is later wrapped
				// in TO_CHAR.
				if (arrayExpression is ConstantExpression valueConstExpression && valueConstExpression != null)
				{
					return ((object[])valueConstExpression.Value).Select(element => Expression.Constant(element));
				}

				// Any other array source, such as a variable or method result, cannot be split
				// into items.
				throw ExceptionBuilder.NotSupported(LinqErrors.ConcatArrayNotSupported);
			}

			// Otherwise each argument is one item, in call order.
			return expression.Arguments;
		}
	}
}
