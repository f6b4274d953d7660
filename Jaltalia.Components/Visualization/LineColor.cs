/*
 * The Graphviz "color" attribute, holding the mapped value of the chosen color member.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class LineColor : GraphAttributeBase
    {
        public LineColor(GraphColor color)
            : base("color", EnumMemberValueConverter.GetEnumMemberValue(color))
        {
        }
    }
}
