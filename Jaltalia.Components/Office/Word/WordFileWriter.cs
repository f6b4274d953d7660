/*
 * Builds a Word document in a new file. The public constructor creates the package at the given
 * path, and the private one adds a main part with an empty body and a fresh style definitions
 * part. Paragraphs and tables are appended to that body in call order, and styles go to that
 * part's Styles element. Disposing the writer disposes the package, so all content has to be added
 * before Dispose.
 */
namespace Jaltalia.Office.Word
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    using Jaltalia.Office.Word.Style;

    [DebuggerDisplay("{Filename}")]
    public sealed class WordFileWriter : IDisposable
    {
        /// <summary>
        /// The chained private constructor runs first, so the package and its parts exist before
        /// Filename is assigned.
        /// </summary>
        public WordFileWriter(string filename) : this(WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document))
        {
            this.Filename = filename;
        }

        public string Filename { get; } = string.Empty;

        private WordFileWriter(WordprocessingDocument document)
        {
            this.document = document;
            this.mainDocumentPart = this.document.AddMainDocumentPart();

            // The body must be created here because the next line reads it with a null-forgiving
            // access and every Add method appends to it.
            this.mainDocumentPart.Document = new Document(new Body());

            this.body = this.mainDocumentPart.Document.Body!;

            this.styleDefinitionsPart = this.mainDocumentPart.StyleDefinitionsPart;

            this.mainDocumentPart = this.document.MainDocumentPart!;
            // AddStyle reaches the style part through mainDocumentPart.StyleDefinitionsPart, which
            // is non-null only after this call has added the part and given it an empty Styles
            // element.
            this.SetStyleDefinitionPart();
        }

        private readonly WordprocessingDocument document;
        private readonly Body body;

        private readonly MainDocumentPart mainDocumentPart;
        private StyleDefinitionsPart? styleDefinitionsPart;

        public string BodyXml => this.body.InnerXml;
        public string MainDocumentPartXml => this.body.InnerXml;

        public void AddParagraph(WordParagraph paragraph)
        {
            if (paragraph is null)
                throw new ArgumentNullException(nameof(paragraph));

            // An OpenXml element can belong to only one parent, so appending the same
            // WordParagraph twice, or one already placed elsewhere, throws.
            this.body.Append(paragraph.Paragraph);
        }

        public void AddParagraph(ICollection<WordParagraph> paragraphs)
        {
            if (paragraphs is null)
                throw new ArgumentNullException(nameof(paragraphs));

            // A null entry throws from the single-item overload after the earlier entries have
            // already been appended.
            foreach (WordParagraph paragraph in paragraphs)
            {
                this.AddParagraph(paragraph);
            }
        }

        public void AddTable(WordTable table)
        {
            if (table is null)
                throw new ArgumentNullException(nameof(table));

            this.body.Append(table.Table);
        }

        public void AddStyle(WordStyleBase styleSheet)
        {
            if (styleSheet is null)
                throw new ArgumentNullException(nameof(styleSheet));

            this.mainDocumentPart.StyleDefinitionsPart!.Styles!.Append(styleSheet.BaseStyle);
        }

        public void AddStyle(ICollection<WordStyleBase> styleSheets)
        {
            if (styleSheets is null)
                throw new ArgumentNullException(nameof(styleSheets));

            foreach (WordStyleBase styleSheet in styleSheets)
            {
                this.AddStyle(styleSheet);
            }
        }

        private void SetStyleDefinitionPart()
        {
            this.styleDefinitionsPart = this.mainDocumentPart.AddNewPart<StyleDefinitionsPart>();
            this.styleDefinitionsPart.Styles = new Styles();
        }

        public void Dispose()
        {
            this.document.Dispose();
        }
    }
}
