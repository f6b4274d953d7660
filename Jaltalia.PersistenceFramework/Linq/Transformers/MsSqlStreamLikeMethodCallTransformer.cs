/*
 * Translates SqlLike on a Stream into a DasSqlLikeExpression. The stream is the matched operand,
 * the pattern is the second argument, and a backslash literal is the third operand. A constant
 * string pattern is first turned into its UTF-8 bytes.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Text;

	using Jaltalia.PersistenceFramework.Internal;
	using Jaltalia.PersistenceFramework.Linq.StatementModel;
	using Remotion.Linq.SqlBackend.SqlPreparation;
	using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
	using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

	internal sealed class MsSqlStreamLikeMethodCallTransformer : IMethodCallTransformer
	{
		internal static MethodInfo[] SupportedMethods { get; } =
		{
			LinqQueryHelper.GetStaticMethod(typeof(LinqExtensions), "SqlLike", typeof(System.IO.Stream), typeof(string))
		};

		public Expression Transform(MethodCallExpression methodCallExpression)
		{
			Check.Argument(methodCallExpression, "methodCallExpression");
			MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 2);
			MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);

			Expression pattern = methodCallExpression.Arguments[1];

			// Only a constant whose value is a string is re-encoded; for example, "ab" becomes the
			// byte array {0x61, 0x62}. Parameter, computed or null patterns are passed on
			// unchanged.
			if (pattern is ConstantExpression constPattern)
			{
				if (constPattern.Value is string data)
				{
					pattern = Expression.Constant(Encoding.UTF8.GetBytes(data));
				}
			}

			return new DasSqlLikeExpression(methodCallExpression.Arguments[0], pattern, new SqlLiteralExpression(@"\"));
		}
	}
}
