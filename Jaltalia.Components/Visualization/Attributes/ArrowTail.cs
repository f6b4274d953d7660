using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization.Attributes
{
    /// <summary>
    /// Sets the "arrowtail" attribute; drawn where the edge direction includes the tail.
    /// </summary>
    public sealed class ArrowTail : GraphAttributeBase
    {
        public ArrowTail(ArrowType arrow)
            : base("arrowtail", EnumMemberValueConverter.GetEnumMemberValue(arrow))
        {
        }
    }
}
