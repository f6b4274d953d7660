/*
 * Graph attribute `fontname`, whose value is the given font name passed through unchanged.
 */
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public sealed class FontName : GraphAttributeBase
    {
        public FontName(string fontName)
            : base("fontname", fontName)
        {
        }
    }
}
