/*
 * Pairs a column's name and position, held together as a ColumnID, with the field metadata of the
 * entity field it projects.
 */
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
   internal sealed class ProjectionColumn
   {
      internal ProjectionColumn( string columnName, int columnPosition, IFieldInfo fieldInfo )
      {
         ColumnId = new ColumnID(columnName, columnPosition);
         FieldInfo = fieldInfo;
      }

      internal ColumnID ColumnId { get; }
      internal IFieldInfo FieldInfo { get; }
   }
}
