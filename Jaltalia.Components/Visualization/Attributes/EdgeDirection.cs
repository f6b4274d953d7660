/*
 * The Graphviz "dir" attribute of an edge, written as the mapped value of the chosen direction
 * member.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization.Attributes
{
    public sealed class EdgeDirection : GraphAttributeBase
    {
        public EdgeDirection(EdgeDirectionType direction)
            : base("dir", EnumMemberValueConverter.GetEnumMemberValue(direction))
        {
        }
    }
}
