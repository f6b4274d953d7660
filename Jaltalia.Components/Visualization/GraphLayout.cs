/*
 * Internal graph attribute `layout`, whose value is the converter's string for the chosen
 * `GraphLayoutType` member. The class is not public.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    internal sealed class GraphLayout : GraphAttributeBase
    {
        internal GraphLayout(GraphLayoutType layout)
            : base("layout", EnumMemberValueConverter.GetEnumMemberValue(layout))
        {
        }
    }
}
