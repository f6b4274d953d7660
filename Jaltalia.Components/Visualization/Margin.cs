using System.Globalization;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    /// <summary>
    /// Space around a node's label, in inches.
    /// </summary>
    public sealed class Margin : GraphAttributeBase
    {
        public Margin(float margin)
            : base("margin", margin.ToString(CultureInfo.InvariantCulture))
        {
        }
    }
}
