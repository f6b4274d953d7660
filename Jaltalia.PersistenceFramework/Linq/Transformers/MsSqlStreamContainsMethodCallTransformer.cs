/*
 * Translates a Contains call whose operands are a Stream and a string into an expression built by
 * DasSqlLikeExpression.Create. The stream is the matched operand and the string is the pattern,
 * passed along with two "%" arguments and three true flags. The pattern is handed over as given,
 * without re-encoding.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
	using System.Linq.Expressions;
	using System.Reflection;

	using Jaltalia.PersistenceFramework.Internal;
	using Jaltalia.PersistenceFramework.Linq.StatementModel;
	using Remotion.Linq.SqlBackend.SqlPreparation;
	using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;

	internal sealed class MsSqlStreamContainsMethodCallTransformer : IMethodCallTransformer
    {
        internal static MethodInfo[] SupportedMethods { get; } =
        {
            LinqQueryHelper.GetStaticMethod(typeof(LinqExtensions), "Contains", typeof(System.IO.Stream), typeof(string))
        };

        public Expression Transform(MethodCallExpression methodCallExpression)
        {
			Check.Argument(methodCallExpression, "methodCallExpression");
			// The count and static checks run before Arguments[1] is read, so a call of any other
			// shape throws instead of indexing past the operands.
			MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, 2);
            MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);

            Expression pattern = methodCallExpression.Arguments[1];
			return DasSqlLikeExpression.Create(methodCallExpression.Arguments[0], pattern, "%",
                "%", true, true, true);
        }
    }
}
