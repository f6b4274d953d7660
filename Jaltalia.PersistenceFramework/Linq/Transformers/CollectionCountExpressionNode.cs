using Remotion.Linq.Clauses;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.Parsing.Structure.IntermediateModel;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms a method call into an expression tree. This class
    /// can not be inherited.</summary>
    internal sealed class CollectionCountExpressionNode :
            ResultOperatorExpressionNodeBase
    {
        /// <summary>Initializes a new instance of the <see
        /// cref="CollectionCountExpressionNode"/> class.</summary>
        /// <param name="parseInfo">The overall context for this node.</param>
        /// <param name="optionalPredicate">An optional predicate expression to
        /// be used in a subsequent where clause.</param>
        public CollectionCountExpressionNode(
                MethodCallExpressionParseInfo parseInfo,
                LambdaExpression optionalPredicate) :
                base(parseInfo, optionalPredicate, null)
        { }

        /// <summary>A count has no item to resolve.</summary>
        public override Expression Resolve(
                ParameterExpression inputParameter,
                Expression expressionToBeResolved,
                ClauseGenerationContext clauseGenerationContext) =>
                throw CreateResolveNotSupportedException();

        /// <summary>Counts the items, like <see cref="CountExpressionNode"/>.</summary>
        protected override ResultOperatorBase CreateResultOperator(
                ClauseGenerationContext clauseGenerationContext) =>
                new CountResultOperator();


        /// <summary>Gets the link to the .NET <see cref="Collection{T}.Count"/>
        /// property.</summary>
        internal static MethodInfo[] Methods { get; } = new[]
        {
                typeof(Collection<>).GetRuntimeMethod(
                        $"get_{nameof(Collection<object>.Count)}",
                        Array.Empty<Type>()),
        };
    }
}
