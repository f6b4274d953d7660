using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Visualization
{
    /// <summary>
    /// HTML-like label of a UML class node: the heading, then one compartment each for the properties, the
    /// referenced properties and the methods. The texts are HTML-ready (escaped by the caller).
    /// </summary>
    public sealed class ClassTextLabel : TextLabel
    {
        public ClassTextLabel(string heading, string color, int border, IEnumerable<string> properties,
            IEnumerable<string> referencedProperties, IEnumerable<string> methods)
            : base("label", "<TABLE BORDER=\"" + border + "\" CELLBORDER=\"1\" CELLSPACING=\"0\" BGCOLOR=\"" + color + "\">"
                + "<TR><TD>" + heading + "</TD></TR>"
                + Compartment(properties) + Compartment(referencedProperties) + Compartment(methods) + "</TABLE>")
        {
        }

        /// <summary>An HTML-like label is written in angle brackets instead of quotes.</summary>
        protected override string DotValue => "<" + Value + ">";

        private static string Compartment(IEnumerable<string> lines)
            => "<TR><TD ALIGN=\"LEFT\" BALIGN=\"LEFT\">" + string.Join("<BR/>", lines ?? Enumerable.Empty<string>()) + "</TD></TR>";
    }
}
