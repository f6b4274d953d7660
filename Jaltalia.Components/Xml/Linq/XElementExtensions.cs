using System.Linq;
using System.Xml.Linq;

namespace Jaltalia.Xml.Linq
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Returns a copy of the element in which every name is local and no xmlns attribute is left.
        /// </summary>
        public static XElement RemoveNamespaces(this XElement element)
        {
            return new XElement(
                element.Name.LocalName,
                element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration).Select(attribute => new XAttribute(attribute.Name.LocalName, attribute.Value)),
                element.Nodes().Select(node => node is XElement child ? RemoveNamespaces(child) : node));
        }
    }
}
