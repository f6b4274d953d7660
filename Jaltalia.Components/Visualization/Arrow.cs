/*
 * Graph attribute `arrowhead`, whose value is the converter's string for the chosen `ArrowType`
 * member.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class Arrow : GraphAttributeBase
    {
        public Arrow(ArrowType arrow)
            : base("arrowhead", EnumMemberValueConverter.GetEnumMemberValue(arrow))
        {
        }
    }
}
