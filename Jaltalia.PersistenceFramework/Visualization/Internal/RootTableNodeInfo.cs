/*
 * Draws a root table as a rounded, filled node coloured from the random integer. During
 * construction it finds every table reachable from its helpers through aggregate-member
 * references, at any depth, and makes one AggregatedTableNodeInfo for each distinct table.
 * AddToGraph draws the root first and then its aggregated tables.
 */
using Jaltalia.Visualization;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  using System.Globalization;

  internal sealed class RootTableNodeInfo : TableNodeInfoBase
  {
    private readonly string color;
    private readonly IList<AggregatedTableNodeInfo> aggregateMembers;
    internal override string Color => this.color;

    internal override NodeStyle NodeStyle =>
      new NodeStyle(NodeStyleType.Rounded, NodeStyleType.Filled);

    internal RootTableNodeInfo(Data.Interfaces.TableIdentifier table,
        IEnumerable<IQueryHelper> helpers, int color)
        : base(table, helpers)
    {
      // The integer is written as uppercase hex with no padding; for example, 255 becomes "#FF".
      this.color = "#" + color.ToString("X", CultureInfo.InvariantCulture);
      this.aggregateMembers = CreateAggregateMembers();
    }

    private IList<AggregatedTableNodeInfo> CreateAggregateMembers()
    {
      var set = new HashSet<IQueryHelper>();

      foreach (var helper in this.Helpers)
      {
        AddAggregateMembers(set, helper);
      }

      return
          (from childHelper in set
           group childHelper by childHelper.TableIdentifier into typesForTable
           select new AggregatedTableNodeInfo(this, typesForTable.Key, typesForTable))
           .ToList();
    }

    /// <summary>
    /// HashSet.Add returns false for a helper that was already visited, so recursion continues only
    /// on the first visit. This also ends reference cycles. Only references marked
    /// IsAggregateMember are followed.
    /// </summary>
    private void AddAggregateMembers(HashSet<IQueryHelper> helpers, IQueryHelper helper)
    {
      foreach (var aggregateMember in
          helper.References)
      {
        if (aggregateMember.IsAggregateMember)
        {
          var childHelper = QueryHelper.GetHelper(aggregateMember.MemberType);
          if (helpers.Add(childHelper))
          {
            AddAggregateMembers(helpers, childHelper);
          }
        }
      }
    }

    internal override void AddToGraph(Graph graph)
    {
      base.AddToGraph(graph);

      foreach (var childInfo in this.aggregateMembers)
      {
        childInfo.AddToGraph(graph);
      }
    }
  }
}
