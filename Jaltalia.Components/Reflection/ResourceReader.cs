/*
 * Pairs an XmlReader with the name of the resource it reads.
 */
namespace Jaltalia.Reflection;

using System.Xml;

public readonly struct ResourceReader
{
    public XmlReader XmlReader { get; }

    public string ResourceName { get; }

    public ResourceReader(XmlReader xmlReader, string resourceName)
    {
        this.XmlReader = xmlReader;
        this.ResourceName = resourceName;
    }
}
