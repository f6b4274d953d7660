namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    using System.Linq.Expressions;

    using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

    /// <summary>
    ///     Transforms full-text contains calls into the Microsoft SQL Server <c>CONTAINS</c> predicate,
    ///     using <c>*</c> as the wildcard character.
    /// </summary>
    /// <remarks>
    ///     This type is thread-safe.
    /// </remarks>
    internal sealed class MsSqlContainsMethodCallTransformer : SqlContainsMethodCallTransformerBase
    {
        /// <summary>
        /// Full-text search marks prefix terms with an asterisk, unlike LIKE's percent sign.
        /// </summary>
        internal override char WildcardCharacter => '*';

        /// <summary>
        /// The first argument is the searched column; the search condition is the already built
        /// constant, so the predicate is CONTAINS(column, condition).
        /// </summary>
        internal override Expression CreateResult(MethodCallExpression methodCallExpression, ConstantExpression searchCondition) => new SqlFunctionExpression(typeof(bool), "CONTAINS", methodCallExpression.Arguments[0], searchCondition);
    }
}
