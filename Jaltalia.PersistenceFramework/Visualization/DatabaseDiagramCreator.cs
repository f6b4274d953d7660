/*
 * Builds a GraphViz digraph of the database tables behind every aggregate-root class in one
 * namespace of an assembly. CreateGraph selects the root types, and CreateRootInfos groups them by
 * table so that each table becomes one RootTableNodeInfo with its own colour. CreateGraphCore then
 * sets the graph label and the default node and edge attributes, and lets each root node add
 * itself and its aggregated tables. The Random has a fixed seed, so the same sequence of root
 * groups gets the same colours on every run.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Visualization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Visualization
{
  /// <summary>
  /// Demonstrates how a GraphViz Diagram on database level can be visualized
  /// </summary>
  public sealed class DatabaseDiagramCreator
  {
    private readonly IList<Type> rootTypes;
    private readonly string name;
    /// <summary>
    /// The seed of 1 makes the colour sequence repeat from run to run; one value is drawn for each
    /// table group.
    /// </summary>
    private readonly Random colors = new Random(1);
    private DatabaseDiagramCreator(string name, IEnumerable<Type> rootTypes)
    {
      this.name = name;
      this.rootTypes = rootTypes.ToList();
    }

    public static Graph CreateGraph(Assembly assembly, string entityNamespace)
    {
      Check.Argument(assembly, nameof(assembly));
      Check.Argument(entityNamespace, nameof(entityNamespace));

      // The namespace must match exactly, so types in sub-namespaces are left out. Interfaces are
      // excluded, but abstract classes that implement IAggregateRoot are kept.
      return new DatabaseDiagramCreator(entityNamespace,
          from type in assembly.GetTypes()
          where typeof(IAggregateRoot).IsAssignableFrom(type)
          && type.Namespace == entityNamespace
          && type.IsInterface == false
          select type).CreateGraphCore();
    }

    private IEnumerable<Internal.RootTableNodeInfo> CreateRootInfos()
    {
      return
          (from rootType in rootTypes
           select new { rootType, helper = QueryHelper.GetHelper(rootType) } into a
           group a.helper by a.helper.TableIdentifier into typesForTable
           select new Internal.RootTableNodeInfo(typesForTable.Key, typesForTable, colors.Next()));
    }

    private Graph CreateGraphCore()
    {
      // The result is materialized once because the roots are read three times below. Re-running
      // the lazy query would build new node infos with different colours.
      var roots = CreateRootInfos().ToList();

      var graph = new Graph(name.Replace('.', '_'), GraphType.Digraph, GraphLayoutType.Default);

      var databases = roots.Select(info => info.Table.DatabaseName).Distinct().ToString(", ");
      var schemas = roots.Select(info => info.Table.SchemaName).Distinct().ToString(", ");

      graph.Add(new TextLabel(Internal.VisualizationMessages.DatabaseDiagramLabel
        .FormatWith(databases, schemas), name, null));

      var normalFont = new FontName("Tahoma");
      graph.Add(normalFont);

      graph.NodeAttributes.Add(new Shape(ShapeType.Record));
      graph.NodeAttributes.Add(normalFont);
      graph.EdgeAttributes.Add(normalFont);
      graph.EdgeAttributes.Add(new Arrow(ArrowType.Normal));

      foreach (var root in roots)
      {
        root.AddToGraph(graph);
      }

      return graph;
    }
  }
}
