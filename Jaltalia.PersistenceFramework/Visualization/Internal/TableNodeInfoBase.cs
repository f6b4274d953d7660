/*
 * Base class for table nodes. It keeps the table identifier, the helpers without duplicates, and a
 * node name in which dots are replaced by underscores. AddToGraph emits a node labelled with the
 * table name, the entity names and one line per field, while subclasses provide the style and the
 * colour.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Visualization;
using Jaltalia.Visualization.Internal;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  internal abstract class TableNodeInfoBase
  {
    /// <summary>
    /// Automatic audit fields are left out by comparing the runtime type name of each field info
    /// with the names of these generic nested types.
    /// </summary>
    private static readonly ICollection<string> autoDateFields = new[]
    {
      typeof(Properties<>.CreationDateTimeMemberInfo).Name,
      typeof(Properties<>.CreationUserMemberInfo).Name,
      typeof(Properties<>.LastChangeDateTimeMemberInfo).Name,
      typeof(Properties<>.LastChangeUserMemberInfo).Name,
      typeof(Properties<>.NullableCreationDateTimeMemberInfo).Name,
      typeof(Properties<>.NullableLastChangeDateTimeMemberInfo).Name
    };

    internal TableNodeInfoBase(TableIdentifier table,
        IEnumerable<IQueryHelper> helpers)
    {
      Table = table;
      // Duplicate helpers are dropped. GetFields reads Helpers[0], which needs at least one
      // helper; the groups built by the callers are never empty.
      Helpers = helpers.Distinct().ToList();
      NodeName = table.Identifier.Replace('.', '_');
    }

    internal abstract string Color { get; }
    internal abstract NodeStyle NodeStyle { get; }

    internal string NodeName { get; }
    internal TableIdentifier Table { get; }
    internal IList<IQueryHelper> Helpers { get; }

    internal virtual void AddToGraph(Graph graph)
    {
      graph.Add(new Node(NodeName,
              new TextLabel(Table.TableName, GetEntityNames(), GetLabelContent(GetFields())),
              NodeStyle,
              new FillColor(Color)));
    }

    private string GetEntityNames()
    {
      // Only interfaces and concrete types are named, with interfaces first. The ordering is
      // stable, so each kind keeps its original order.
      return (from helper in Helpers
              select helper.EntityType into entityType
              where entityType.IsInterface || !entityType.IsAbstract
              orderby entityType.IsInterface ? 0 : 1
              select entityType)
              .ToString(helper => helper.Name, ", ");
    }

    /// <summary>
    /// Fields come only from the first helper. Primary-key fields come first in key order, the rest
    /// get int.MaxValue, and ties are sorted by DbFieldName. For example, keys [Id, Version] give
    /// Id, Version, and then the other fields alphabetically.
    /// </summary>
    private IEnumerable<IFieldInfo> GetFields()
    {
      return
          from a in
              (from @field in
                  Helpers[0].DatabaseFields
               let keyFields = Helpers[0].PrimaryKeyFields.ToList()
               select new { @field, keyFields })
          where !autoDateFields.Contains(a.@field.GetType().Name)
          orderby a.keyFields.Contains(a.@field) ? a.keyFields.IndexOf(a.@field) : int.MaxValue,
                a.@field.DbFieldName
          select a.@field;
    }

    private static IEnumerable<string> GetLabelContent(IEnumerable<IFieldInfo> DatabaseFields)
    {
      foreach (var field in DatabaseFields)
      {
        // Produces lines like "* ID : T \[Id\]", where "*" marks a key field and "+" any other
        // field. A "?" is added only for nullable string fields.
        yield return string.Format("{0} {1} : ",
           (field.IsPrimaryKeyField ? '*' : '+'), field.DbFieldName) +
           field.MemberType.GetShortTypeName() +
           (field.MemberType == typeof(string) &&
                    field.IsNullable ? "?" : string.Empty) +
                " \\[" + field.MemberName + "\\]";
      }
    }
  }
}
