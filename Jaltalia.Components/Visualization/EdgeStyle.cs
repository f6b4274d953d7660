/*
 * Graph attribute `style` for edges, built from any number of style flags by the base class's
 * `ToString` helper.
 */
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class EdgeStyle : GraphAttributeBase
    {
        public EdgeStyle(params EdgeStyleType[] styles)
            : base("style", ToString(styles))
        {
        }
    }
}
