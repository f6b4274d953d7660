/*
 * Writes a string into a Word run as Text elements, putting a Break wherever the
 * WordConstants.NewLine pattern matches, so a, newline, b becomes Text a, Break, Text b.
 */
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;

namespace Jaltalia.Office.Word.Internal
{
    using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
    internal static partial class WordStringSplitter
    {
        internal static void SetString(Run run, string text)
        {
            // Split text
            var splitter = new Regex(WordConstants.NewLine);
            // Null text makes Regex.Split throw, and empty text yields one empty piece, so index 0
            // always exists. New elements are appended after any children the run already has.
            var splittedText = splitter.Split(text);

            // First
            var firstText = run.AppendChild(new Text(splittedText[0]));
            firstText.SetAttribute(new OpenXmlAttribute(WordConstants.XmlSpace, WordConstants.XmlNamespace, "preserve"));

            // Insert breaks
            foreach (var item in splittedText.Skip(1))
            {
                run.AppendChild(new Break());

                var addedText = run.AppendChild(new Text(item));
                addedText.SetAttribute(new OpenXmlAttribute(WordConstants.XmlSpace, WordConstants.XmlNamespace, "preserve"));
            }
        }
    }
}
