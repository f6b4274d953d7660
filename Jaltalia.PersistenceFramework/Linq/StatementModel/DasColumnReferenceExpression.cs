/*
 * Column reference that keeps the IFieldInfo of the column it points to, so later stages can still
 * reach mapping metadata through IMappedField after a column is referenced under another table
 * alias. The internal constructor copies type, name, key flag and field from the referenced
 * column. The private one serves Update, which keeps ReferencedEntity and FieldInfo while taking
 * the new type, alias, name and key flag.
 */
namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
  using System;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

  internal sealed class DasColumnReferenceExpression :
    SqlColumnReferenceExpression,
    IMappedField
  {
    private DasColumnReferenceExpression(Type type, string tableAlias, string columnName, bool isPrimaryKey, SqlEntityExpression referencedEntity, IFieldInfo fieldInfo)
      : base(type, tableAlias, columnName, isPrimaryKey, referencedEntity)
    {
      this.FieldInfo = fieldInfo;
    }

    /// <summary>
    /// The cast needs the referenced column to implement IMappedField, as both Das column classes
    /// do; any other column type throws InvalidCastException here.
    /// </summary>
    internal DasColumnReferenceExpression(SqlColumnExpression referencedColumn, string tableAlias, SqlEntityExpression referencedEntity)
      : base(referencedColumn.Type, tableAlias, referencedColumn.ColumnName, referencedColumn.IsPrimaryKey, referencedEntity)
    {
      this.FieldInfo = ((IMappedField)referencedColumn).FieldInfo;
    }

    public override SqlColumnExpression Update(Type type, string tableAlias, string columnName, bool isPrimaryKey)
    {
      return new DasColumnReferenceExpression(type, tableAlias, columnName, isPrimaryKey, this.ReferencedEntity, this.FieldInfo);
    }

    public IFieldInfo FieldInfo { get; }
  }
}
