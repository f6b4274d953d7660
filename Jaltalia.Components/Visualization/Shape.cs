/*
 * The Graphviz "shape" attribute of a node, holding the mapped value of the chosen shape member.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class Shape : GraphAttributeBase
    {
        public Shape(ShapeType shape)
            : base("shape", EnumMemberValueConverter.GetEnumMemberValue(shape))
        {
        }
    }
}
