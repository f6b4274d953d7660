/*
 * Graph attribute `fillcolor`, taken either as a raw color string or from a `GraphColor` member
 * via the enum converter.
 */
using Jaltalia.Mapping;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class FillColor : GraphAttributeBase
    {
        public FillColor(string color)
            : base("fillcolor", color)
        {
        }

        /// <summary>
        /// The enum form converts the member to its string and delegates to the string constructor.
        /// </summary>
        public FillColor(GraphColor color)
            : this(EnumMemberValueConverter.GetEnumMemberValue(color))
        {
        }
    }
}
