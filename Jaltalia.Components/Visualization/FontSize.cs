/*
 * Graph attribute `fontsize`. The integer is written with the invariant culture, so the text is
 * the same whatever the current locale.
 */
using System.Globalization;

using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class FontSize : GraphAttributeBase
    {
        public FontSize(int size)
            : base("fontsize", size.ToString(CultureInfo.InvariantCulture))
        {
        }
    }
}
