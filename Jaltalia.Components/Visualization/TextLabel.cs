using System.Collections.Generic;
using System.Linq;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    public class TextLabel : GraphAttributeBase
    {
        public TextLabel(string text)
            : base("label", text)
        {
        }

        /// <summary>
        /// Record label with three fields stacked: heading, sub-heading and the lines, each left-aligned.
        /// </summary>
        public TextLabel(string heading, string subHeading, IEnumerable<string> lines)
            : base("label", "{" + heading + "|" + subHeading + "|" + string.Concat((lines ?? Enumerable.Empty<string>()).Select(line => line + "\\l")) + "}")
        {
        }

        protected TextLabel(string name, string value)
            : base(name, value)
        {
        }
    }
}
