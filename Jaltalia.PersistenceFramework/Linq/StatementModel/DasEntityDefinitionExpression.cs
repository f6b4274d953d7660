/*
 * Entity definition for one table in a statement. It carries the data-context helper so
 * InjectWhereClause can add soft-delete and tenant filters on its table alias. GetColumn looks
 * columns up by name, and CreateReference wraps this entity in a DasEntityReferenceExpression.
 * VisitChildren and Update both copy the whereClauseInjected flag into the new instance, so
 * rewritten trees do not receive the filters twice.
 */
namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
  using System;
  using System.Linq;
  using System.Linq.Expressions;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlStatementModel;
  using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
  using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

  internal sealed class DasEntityDefinitionExpression :
    SqlEntityDefinitionExpression
  {
    private readonly IDataContextHelper helper;
    /// <summary>
    /// Set once the filters have been added; carried into every copy made by VisitChildren and
    /// Update.
    /// </summary>
    private bool whereClauseInjected;

    internal DasEntityDefinitionExpression(Type entityType, string tableAlias, string entityName, Func<SqlEntityExpression, Expression> identityExpressionGenerator, IDataContextHelper helper, params SqlColumnExpression[] projectionColumns)
      : base(entityType, tableAlias, entityName, identityExpressionGenerator, projectionColumns)
    {
      this.helper = Check.Argument(helper, nameof(helper));
    }

    private DasEntityDefinitionExpression(Type entityType, string tableAlias, string entityName, Func<SqlEntityExpression, Expression> identityExpressionGenerator, IDataContextHelper helper, bool whereClauseInjected, params SqlColumnExpression[] projectionColumns)
      : this(entityType, tableAlias, entityName, identityExpressionGenerator, helper, projectionColumns)
    {
      this.whereClauseInjected = whereClauseInjected;
    }

    public override SqlEntityExpression CreateReference(string newTableAlias, Type newType)
    {
      return new DasEntityReferenceExpression(newType, newTableAlias, this);
    }

    /// <summary>
    /// Single throws when no column, or more than one, has the name, so column names must be unique
    /// within the entity. The found column is returned as is only when both alias and type match.
    /// Otherwise a new definition is built on this alias with the requested type, reusing the field
    /// mapping, which needs the found column to implement IMappedField. The isPrimaryKeyColumn
    /// argument is not read.
    /// </summary>
    public override SqlColumnExpression GetColumn(Type type, string columnName, bool isPrimaryKeyColumn)
    {
      var referencedColumn = this.Columns.Single(c => c.ColumnName == columnName);

      if (referencedColumn.OwningTableAlias == this.TableAlias && referencedColumn.Type == type)
      {
        return referencedColumn;
      }

      return new DasColumnDefinitionExpression(((IMappedField)referencedColumn).FieldInfo, type, this.TableAlias);
    }

    /// <summary>
    /// The flag is set before any condition is added, so a second call, or a call on a copy that
    /// inherited the flag, adds nothing. The deleted-column filter compares that column with its
    /// alive value. The tenant filter follows only when a tenant field exists and yields a value
    /// that is not the default.
    /// </summary>
    internal void InjectWhereClause(SqlStatementBuilder sqlStatementBuilder, ITenantInfo tenant)
    {
      if (this.whereClauseInjected)
      {
        return;
      }

      this.whereClauseInjected = true;

      var deletedColumnInfo = this.helper.DeletedColumnInfo;
      if (deletedColumnInfo != null)
      {
        sqlStatementBuilder.AddWhereCondition(
          Expression.Equal(
            new SqlColumnDefinitionExpression(deletedColumnInfo.ColumnType, this.TableAlias, deletedColumnInfo.ColumnName, false),
            MakeLiteralConstantExpression(deletedColumnInfo.AliveValue)));
      }

      var tenantField = this.helper.TenantField;
      if (tenantField == null)
      {
        return;
      }

      var tenantValue = tenantField.GetTenantDbValue(tenant);
      if (tenantValue == default)
      {
        return;
      }

      sqlStatementBuilder.AddWhereCondition(
        Expression.Equal(
          new DasColumnDefinitionExpression(tenantField, tenantValue.GetType(), this.TableAlias),
          MakeLiteralConstantExpression(tenantValue)));
    }

    /// <summary>
    /// Strings, long and int values become SqlLiteralExpression and so are rendered as literals in
    /// the statement text; any other type becomes an ordinary constant. The value must not be null,
    /// because GetType is called on it first.
    /// </summary>
    private static Expression MakeLiteralConstantExpression(object value)
    {
      var type = value.GetType();

      if (type == typeof(string))
      {
        return new SqlLiteralExpression((string)value);
      }

      type = LinqQueryHelper.GetNonNullableValueType(type);

      if (type == typeof(long))
      {
        return new SqlLiteralExpression((long)value, false);
      }

      if (type == typeof(int))
      {
        return new SqlLiteralExpression((int)value, false);
      }

      return Expression.Constant(value);
    }

    /// <summary>
    /// When no column changed, VisitAndConvert gives back the same collection, so the reference
    /// comparison keeps this instance. Otherwise the copy keeps the helper and injection flag but
    /// passes null as the entity name.
    /// </summary>
    protected override Expression VisitChildren(ExpressionVisitor visitor)
    {
      Check.Argument<ExpressionVisitor>(visitor, nameof(visitor));

      var visitedColumns = visitor.VisitAndConvert(this.Columns, nameof(this.VisitChildren));

      return visitedColumns == this.Columns
          ? this
          : new DasEntityDefinitionExpression(this.Type, this.TableAlias, null, this.IdentityExpressionGenerator, this.helper, this.whereClauseInjected, visitedColumns.ToArray());
    }

    public override SqlEntityExpression Update(Type itemType, string tableAlias, string entityName)
    {
      return new DasEntityDefinitionExpression(itemType, tableAlias, entityName, this.IdentityExpressionGenerator, this.helper, this.whereClauseInjected, this.Columns.ToArray());
    }
  }
}
