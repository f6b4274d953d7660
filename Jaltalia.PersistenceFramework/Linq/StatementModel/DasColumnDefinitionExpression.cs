/*
 * Extends the re-linq column definition so each column also carries the mapped IFieldInfo it was
 * built from, exposed through IMappedField. The short constructor takes the column name from the
 * field's DbFieldName. Both constructors take the primary-key flag from the field, and Update
 * rebuilds through the long constructor so the field survives tree rewrites.
 */
namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
  using System;
  using Jaltalia.PersistenceFramework.Internal;
  using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

  internal sealed class DasColumnDefinitionExpression :
    SqlColumnDefinitionExpression,
    IMappedField
  {
    internal DasColumnDefinitionExpression(IFieldInfo fieldInfo, Type memberType, string owningTableAlias)
      : this(fieldInfo, memberType, owningTableAlias, fieldInfo.DbFieldName)
    {
    }

    internal DasColumnDefinitionExpression(IFieldInfo fieldInfo, Type memberType, string owningTableAlias, string columnName)
      : base(memberType, owningTableAlias, columnName, fieldInfo.IsPrimaryKeyField)
    {
      this.FieldInfo = fieldInfo;
    }

    public IFieldInfo FieldInfo { get; }

    /// <summary>
    /// The isPrimaryKey argument is not used here. The rebuilt column takes its key flag again from
    /// FieldInfo.IsPrimaryKeyField, so the flag stays tied to the mapping.
    /// </summary>
    public override SqlColumnExpression Update(Type type, string owningTableAlias, string columnName, bool isPrimaryKey)
    {
      return new DasColumnDefinitionExpression(this.FieldInfo, type, owningTableAlias, columnName);
    }
  }
}
