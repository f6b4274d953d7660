namespace Jaltalia.Office.Word.Style;

using DocumentFormat.OpenXml;

/// <summary>
/// Wraps one properties element that a table style attaches either to the whole table or to one
/// conditional region.
/// </summary>
public abstract class WordStylePropertiesBase
{
    protected WordStylePropertiesBase()
    {
        // Intentionally empty, this is abstract and only used as a data type
    }

    internal abstract OpenXmlElement PropertiesBaseElement { get; }
}
