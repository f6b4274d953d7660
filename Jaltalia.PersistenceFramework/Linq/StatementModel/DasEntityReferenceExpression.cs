using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Remotion.Linq.Clauses.Expressions;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
	/// <summary>
	/// Represents an expression (or sub-expression) that refers to an entity without referring to a mapped relation or column. This includes:
	/// - references to a <see cref="DasResolvedSimpleTableInfo"/>, as created by <see cref="DasQuerySourceMapping.GetTableForFromExpression"/>.
	/// - references to an outer <see cref="SqlQueryReferenceExpression"/> as created by <see cref="MethodCallExpressionSqlExpressionNodeTypeProvider"/>
	/// </summary>
	internal sealed class DasEntityReferenceExpression
		:	SqlEntityReferenceExpression
	{
	    /// <summary>
	    /// Initializes a new instance of the <see cref="DasEntityReferenceExpression"/> class.
	    /// </summary>
	    /// <param name="itemType">The <see cref="IQuerySource.ItemType"/> of the expression's owning <see cref="IQuerySource"/>.</param>
	    /// <param name="tableAlias">The <see cref="SqlTableReferenceExpression.TableAlias"/> of the expression's owning <see cref="IQuerySource"/>.</param>
	    /// <param name="referencedEntity">The <see cref="SqlEntityExpression"/> containing the referenced column definitions.</param>
	    internal DasEntityReferenceExpression ( Type itemType, string tableAlias,SqlEntityExpression referencedEntity )
            : this ( itemType, tableAlias, null,referencedEntity )
	    {
	    }

	    /// <summary>
	    /// Initializes a new instance of the <see cref="DasEntityReferenceExpression"/> class.
	    /// </summary>
	    /// <param name="itemType">The <see cref="IQuerySource.ItemType"/> of the expression's owning <see cref="IQuerySource"/>.</param>
	    /// <param name="tableAlias">The <see cref="SqlTableReferenceExpression.TableAlias"/> of the expression's owning <see cref="IQuerySource"/>.</param>
	    /// <param name="entityName">For <see cref="NamedEntityExpression">named entity expressions</see>, specifies the name of the entity (i.e., table or view).</param>
	    /// <param name="referencedEntity">The <see cref="SqlEntityExpression"/> containing the referenced column definitions.</param>
	    internal DasEntityReferenceExpression ( Type itemType, string tableAlias, string entityName,SqlEntityExpression referencedEntity )
            : base ( itemType, tableAlias, entityName, referencedEntity )
	    {
		    // Each referenced column is wrapped so it carries this reference's table alias, while
		    // still pointing at the original entity's column definitions.
		    Columns = Array.AsReadOnly ( referencedEntity.Columns.Select ( referencedColumn => (SqlColumnExpression)CreateColumn ( referencedColumn ) ).ToArray() );
	    }

	    #region Overrides

	    /// <summary>
	    /// Gets the <see cref="SqlColumnExpression"/> expressions referenced by this <see cref="SqlEntityExpression"/>. This can be used within SQL expressions using the
	    /// <see cref="ExpressionType.MemberAccess"/> expression node type), or in <see cref="ExplicitSelectExpression"/>s (which are used in query modifications involving subqueries,
	    /// e.g., when implementing <see cref="ExpressionHelpers.OuterJoin"/> semantics).
	    /// </summary>
	    public sealed override ReadOnlyCollection<SqlColumnExpression> Columns
        {
		    // Set once in the constructor, so the column list always matches the referenced entity
		    // at construction time and is never rebuilt.
		    get;
	    }

	    /// <summary>
	    /// The cast at the caller relies on the wrapper being a SqlColumnExpression; returning any
	    /// other column type would make the constructor throw.
	    /// </summary>
	    private SqlColumnExpression CreateColumn ( SqlColumnExpression referencedColumn )
	    {
		    return new DasColumnReferenceExpression ( referencedColumn,TableAlias,ReferencedEntity );
	    }

	    /// <summary>
	    /// Creates a new <see cref="SqlEntityExpression"/> referring to the current <see cref="SqlEntityExpression"/>.
	    /// </summary>
	    /// <param name="newTableAlias">The table alias to be used by the new <see cref="SqlEntityExpression"/>.</param>
	    /// <param name="newType">The <see cref="Expression.Type"/> for the new <see cref="SqlEntityExpression"/>.</param>
	    /// <returns>A new <see cref="SqlEntityExpression"/>.</returns>
	    public sealed override SqlEntityExpression CreateReference(string newTableAlias, Type newType)
	    {
		    // The new reference points at this instance rather than at this instance's referenced
		    // entity, so repeated calls build a chain of references under new aliases.
		    return new DasEntityReferenceExpression(newType,newTableAlias,this);
	    }

	    /// <summary>
	    /// Updates this <see cref="SqlEntityExpression"/>.
	    /// </summary>
	    /// <returns>
	    /// A new <see cref="SqlEntityExpression"/> with the specified <paramref name="itemType"/>, <paramref name="tableAlias"/> and <paramref name="entityName"/>, and the same
	    /// <see cref="ReferencedEntity"/> as this instance.
	    /// </returns>
	    public sealed override SqlEntityExpression Update(Type itemType,String tableAlias,String entityName)
	    {
		    // Unlike the reference created above, an update keeps the same referenced entity and
		    // only swaps type, alias and name.
		    return new DasEntityReferenceExpression(itemType,tableAlias,entityName,ReferencedEntity);
	    }
	    #endregion
    }
}
