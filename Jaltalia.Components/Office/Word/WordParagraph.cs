/*
 * Wraps an OpenXml Paragraph that holds one Run, whose text is read and written through
 * WordStringSplitter, and a ParagraphStyleId that names the paragraph's style.
 */
namespace Jaltalia.Office.Word
{
    using DocumentFormat.OpenXml.Wordprocessing;

    using Jaltalia.Diagnostics;
    using Jaltalia.Office.Word.Internal;

    public sealed class WordParagraph
    {
        private readonly ParagraphProperties paragraphProperties;
        private readonly Run run;

        /// <summary>
        /// Without a style id, a new GUID string from EnvironmentHelper is used.
        /// </summary>
        public WordParagraph(string textValue) : this(textValue, EnvironmentHelper.NewGuidString(true))
        {
        }

        public WordParagraph(string textValue, string styleId)
        {
            this.Paragraph = new Paragraph();
            this.run = this.Paragraph.AppendChild(new Run());
            this.Text = textValue;

            // PrependChild places the properties before the run, because the WordprocessingML
            // schema requires pPr to be a paragraph's first child.
            this.paragraphProperties = this.Paragraph.PrependChild(new ParagraphProperties());

            this.paragraphProperties.ParagraphStyleId = new ParagraphStyleId { Val = styleId };
        }

        internal Paragraph Paragraph { get; }

        public string? StyleId
        {
            get => this.paragraphProperties.ParagraphStyleId!.Val!;
            set => this.paragraphProperties.ParagraphStyleId!.Val = value;
        }

        public string? Text
        {
            get => WordStringSplitter.GetString(this.run);
            set => WordStringSplitter.SetString(this.run, value);
        }
    }
}
