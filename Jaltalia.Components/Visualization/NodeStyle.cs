/*
 * Graph attribute `style` for nodes, combining the given style flags through the base class's
 * `ToString` helper.
 */
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class NodeStyle : GraphAttributeBase
    {
        public NodeStyle(params NodeStyleType[] nodeStyleTypes)
            : base("style", ToString(nodeStyleTypes))
        {
        }
    }
}
