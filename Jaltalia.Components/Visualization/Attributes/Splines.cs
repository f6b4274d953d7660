/*
 * The Graphviz "splines" attribute, added by one Graph constructor and written as the chosen
 * member's mapped value.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization.Attributes
{
    internal sealed class Splines : GraphAttributeBase
    {
        internal Splines(SplinesType splines)
            : base("splines", EnumMemberValueConverter.GetEnumMemberValue(splines))
        {
        }
    }
}
