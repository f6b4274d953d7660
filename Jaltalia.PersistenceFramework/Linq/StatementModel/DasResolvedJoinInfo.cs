using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using JetBrains.Annotations;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
	/// <summary>
	/// Specializes <see cref="ResolvedJoinInfo"/> to set the <see cref="IJoinInfo.JoinCondition"/> based on a list of left and right keys as
	/// produced by <see cref="ExpressionHelpers.GetJoinKeys"/>. They keys are combined in a binary equals comparison, and the several comparisons
	/// are combined with a binary AND operation.
	/// </summary>
	/// <remarks>
	/// This class is meant to be created by <see cref="ResolvedSubStatementTableInfo.ResolveReference"/>.
	/// </remarks>
	internal sealed class DasResolvedJoinInfo
		:	ResolvedJoinInfo
	    ,	IJoinInfo
	{
	    /// <summary>
	    /// Initializes a new instance of the <see cref="DasResolvedJoinInfo"/> class.
	    /// </summary>
	    /// <param name="foreignTableInfo">The foreign table info .</param>
	    /// <param name="leftKeys">The left keys.</param>
	    /// <param name="rightKeys">The right keys.</param>
	    /// <param name="useInnerSemantics">if set to <c>true</c> then inner joins will produce results otherwise left outer joins will.</param>
	    internal DasResolvedJoinInfo([NotNull] IResolvedTableInfo foreignTableInfo,[NotNull] IEnumerable<Expression>leftKeys,[NotNull] IEnumerable<Expression>rightKeys,bool useInnerSemantics)
			:	base ( foreignTableInfo,GenerateJoinCondition ( leftKeys,rightKeys ) )
		{
            // Only the key-only constructor can request inner semantics; it records the flag
            // without changing the generated condition.
            UseInnerSemantics = useInnerSemantics;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DasResolvedJoinInfo"/> class.
        /// </summary>
        /// <param name="foreignTableInfo">The foreign table info.</param>
        /// <param name="leftKeys">The left keys.</param>
        /// <param name="rightKeys">The right keys.</param>
        /// <param name="additionalJoinExpression">An optional expression to and with the added keys.</param>
        internal DasResolvedJoinInfo([NotNull] IResolvedTableInfo foreignTableInfo,[NotNull] IEnumerable<Expression>leftKeys,[NotNull] IEnumerable<Expression>rightKeys,Expression additionalJoinExpression)
			:	base ( foreignTableInfo,additionalJoinExpression == null ? GenerateJoinCondition ( leftKeys,rightKeys ) : Expression.AndAlso ( GenerateJoinCondition ( leftKeys,rightKeys ),additionalJoinExpression ) )
		{
			// When an extra join expression is supplied the join is always treated as a left outer
			// join.
			UseInnerSemantics = false;
		}

		/// <summary>
		/// Keys are paired by position: with left (A, B) and right (X, Y) the condition is A = X
		/// AND B = Y. Zip drops any extra keys when the lists differ in length, and Aggregate
		/// throws on an empty key list.
		/// </summary>
		private static Expression GenerateJoinCondition(IEnumerable<Expression>leftKeys,IEnumerable<Expression>rightKeys)
		{
			var joinComparisons = leftKeys
				.Zip ( rightKeys,Expression.Equal )
				.Aggregate ( Expression.AndAlso );

			return joinComparisons;
		}

        /// <summary>
        /// Read by join generation to choose between inner and left outer join.
        /// </summary>
        internal bool UseInnerSemantics { get; }
	}
}
