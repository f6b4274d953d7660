namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	using Remotion.Linq.Clauses.Expressions;
    using Remotion.Linq.SqlBackend.SqlPreparation;
	using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
    using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

    /// <summary>
    ///     Transforms calls to the
    ///     <see cref="System.Linq.Queryable" />
    ///     <see cref="Queryable.AsQueryable" />
    ///     methods by returning the first argument of the method call and throwing an exception if that argument is
    ///     not a member of a query source.
    /// </summary>
    /// <remarks>
    ///     This type is thread-safe.
    /// </remarks>
    internal sealed class MaintainingAsQueryableMethodCallTransformer : IMethodCallTransformer
	{
		/// <summary>
		///     Gets the supported methods. This includes all public static
		///     <see cref="Queryable.AsQueryable" /> overloads of <see cref="System.Linq.Queryable" />.
		/// </summary>
		/// <value>
		///     The supported methods.
		/// </value>
		internal static IEnumerable<MethodInfo> SupportedMethods { get; } = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static)
				.Where(method => method.Name == "AsQueryable")
				.ToList()
			;

		/// <summary>
		///     Transforms the specified method call expression.
		/// </summary>
		/// <param name="methodCallExpression">The methodCallExpression.</param>
		/// <returns>
		///     The transformed expression.
		/// </returns>
		public Expression Transform(MethodCallExpression methodCallExpression)
		{
			// AsQueryable is an extension method, so the queryable source arrives as the single
			// argument and no instance object is allowed.
			MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);
			MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 1);

			// Only a member access on a query source can stand in for a table reference; anything
			// else, including a constant collection, has no SQL form here.
			var sqlTableReferenceExpression = methodCallExpression.Arguments[0] as MemberExpression;

			// A null cast result or a member hanging off anything but a query source both end in
			// the same error, so callers cannot tell the two cases apart.
			if (sqlTableReferenceExpression == null || !(sqlTableReferenceExpression.Expression is QuerySourceReferenceExpression))
			{
				throw ExceptionBuilder.InvalidOperation(LinqErrors.AsQueryableError);
			}

			// The member expression itself is returned, so AsQueryable disappears from the
			// generated SQL and the member is translated as if it had been used directly.
			return sqlTableReferenceExpression;
		}

	}

}
