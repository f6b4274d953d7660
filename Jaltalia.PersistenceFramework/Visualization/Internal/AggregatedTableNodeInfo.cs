/*
 * Draws a table that is reached from a root table through aggregate-member references. It takes
 * the root's colour, uses a rounded but unfilled style, and links itself to its root.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Visualization;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  internal sealed class AggregatedTableNodeInfo : TableNodeInfoBase
  {
    private readonly RootTableNodeInfo rootTable;

    internal AggregatedTableNodeInfo(RootTableNodeInfo rootTable, TableIdentifier table,
        IEnumerable<IQueryHelper> helpers)
        : base(table, helpers)
    {
      this.rootTable = rootTable;
    }

    internal override string Color => rootTable.Color;

    internal override NodeStyle NodeStyle =>
      new NodeStyle(NodeStyleType.Rounded);

    internal override void AddToGraph(Graph graph)
    {
      base.AddToGraph(graph);
      // The edge points from the aggregated table to its root node.
      graph.Add(new Edge(this.NodeName, rootTable.NodeName));
    }
  }
}
