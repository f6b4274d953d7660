/*
 * Drops a Queryable or Enumerable Cast or OfType call when its result has the same element type as
 * its source, returning the source expression in its place. Any other call, including a Cast or
 * OfType to object, is returned as it is.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	/// <summary>
	/// Removes useless <c>OfType</c> calls, which result in nothing because the element has the same type as the parent was.
	/// </summary>
	internal sealed class RemovingUselessCastAndOfTypeCallsExpressionTransformer : IExpressionTransformer<MethodCallExpression>
	{
		private readonly static ExpressionType[] supportedExpressionTypes = new[] { ExpressionType.Call };

		#region IExpressionTransformer<MethodCallExpression> Members

		public ExpressionType[] SupportedExpressionTypes
		{
			get { return supportedExpressionTypes; }
		}

		public Expression Transform(MethodCallExpression expression)
		{
			Check.Argument(expression, nameof(expression));

			// Cast and OfType take only the source, so any other argument count rules the call
			// out.
			if (expression.Arguments == null || expression.Arguments.Count != 1 || (expression.Method.DeclaringType != typeof(Queryable) && expression.Method.DeclaringType != typeof(Enumerable)))
			{
				return expression;
			}

			bool isCastOrOfTypeMethod = expression.Method.Name == "Cast" || expression.Method.Name == "OfType";
			if (!isCastOrOfTypeMethod)
			{
				return expression;
			}

			Type oldType = expression.Arguments[0].Type;
			if (!typeof(IEnumerable).IsAssignableFrom(oldType))
			{
				return expression;
			}

			Type newType = LinqQueryHelper.GetElementType(expression.Type);

			// A change to object is kept, even when the source elements are object too.
			bool typeChangedToObject = newType == typeof(object);
			if (typeChangedToObject)
			{
				return expression;
			}

			// OfType<Order>() on an IQueryable<Order> keeps the element type and is replaced by
			// its source; on an IQueryable<Entity> it stays.
			bool typeChanged = newType != LinqQueryHelper.GetElementType(oldType);
			if (!typeChanged)
			{
				return expression.Arguments[0];
			}

			return expression;
		}

		#endregion
	}
}
