namespace Jaltalia.Office.Word.Internal;

/// <summary>Names shared by the Word writer: the line break pattern and the xml:space attribute.</summary>
internal static class WordConstants
{
    internal const string NewLine = "\r?\n";

    internal const string XmlSpace = "xml:space";

    internal const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";
}
