/*
 * Holds the data for one edge between class-diagram nodes: the source and target names, the
 * resolved target node, the arrow ends, the edge style, the role and the multiplicity. The
 * direction is forward unless a caller changes it.
 */
using Jaltalia.Visualization;
using Jaltalia.Visualization.Attributes;
using System.Diagnostics;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  [DebuggerDisplay("{SourceName} => {TargetName}")]
  internal class ClassAssociationInfo
  {
    internal ClassNodeInfo Target { get; set; }
    internal string TargetName { get; set; }
    internal string SourceName { get; set; }
    internal ArrowType ArrowHeadType { get; set; }
    internal ArrowType ArrowTailType { get; set; }
    internal string SourceRole { get; set; }
    internal string TargetMultiplicity { get; set; }
    internal EdgeStyleType EdgeStyleType { get; set; }
    internal EdgeDirectionType EdgeDirectionType { get; set; } = EdgeDirectionType.Forward;
  }
}
