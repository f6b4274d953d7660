using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Parameter für den Excel-Import.
    /// </summary>
    public sealed class ExcelImportParameters
    {
        /// <summary>
        /// Set when this object opened the file reader itself, so Close disposes only readers it
        /// owns, never one supplied by the caller.
        /// </summary>
        private bool mustDisposeFileReader;

        /// <summary>
        /// Ruft die Einlesequelle ab oder legt sie fest.
        /// </summary>
        public ExcelImportSource ImportSource { get; set; }

        /// <summary>
        /// Ruft den Dateinamen der einzulesenden Excel-Datei ab oder legt ihn fest.
        /// </summary>
        public string? Filename { get; set; }

        /// <summary>
        /// Ruft den <see cref="Stream"/> mit der einzulesenden Excel-Datei ab oder legt ihn fest.
        /// </summary>
        public Stream? Stream { get; set; }

        /// <summary>
        /// Ruft den <see cref="ExcelFileReader"/> mit der einzulesenden Excel-Datei ab oder legt ihn fest.
        /// </summary>
        public ExcelFileReader? FileReader { get; set; }

        /// <summary>
        /// Ruft den Namen des einzulesenden Arbeitsblatts ab oder legt ihn fest.
        /// </summary>
        /// <remarks>
        /// Ist <see cref="SheetName"/> nicht gesetzt, wird
        /// das erste vorhandene Arbeitsblatt verwendet.
        /// </remarks>
        public string? SheetName { get; set; }

        /// <summary>
        /// Ruft den <see cref="ExcelSheetReader"/> mit dem einzulesenden Arbeitsblatt ab oder legt
        /// ihn fest.
        /// </summary>
        public ExcelSheetReader? SheetReader { get; set; }

        /// <summary>
        /// Ruft den einzulesenden Text ab oder legt ihn fest.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// Ruft die zu importierenden Textzeilen ab oder legt sie fest.
        /// </summary>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only")]
        public IList<string>? TextRows { get; set; }

        /// <summary>
        /// Ruft den Index der Kopfzeile ab oder legt ihn fest.
        /// </summary>
        /// <value>
        /// Gibt der Wert <c>null</c> an, wird die Kopfzeilse automatisch anhand der Eigenschaftsnamen
        /// ermittelt.
        /// </value>
        public int? HeaderLineIndex { get; set; }

        /// <summary>
        /// Ruft die anzuwendenden Optionen der Zeichenketten-Trimmung ab oder legt sie fest.
        /// </summary>
        public StringTrimOption TrimOption { get; set; }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob ohne Inhalt eingelesene Zeilen übersprungen werden
        /// sollen, oder legt ihn fest.
        /// </summary>
        public bool SkipEmptyRows { get; set; }

        /// <summary>
        /// Ruft ein Enumerable von Abbildungen der einzulesenden Spalten auf die Eigenschaften des
        /// Ziel-Datenobjekts ab oder legt es fest.
        /// </summary>
        /// <remarks>
        /// Ist <see cref="PropertyMappings"/> nicht gesetzt, werden die Eigenschaften des Ziel-Datenobjekts
        /// anhand des Datenvertrags ausgelesen.
        /// </remarks>
        public IEnumerable<PropertyMapping>? PropertyMappings { get; set; }

        /// <summary>
        /// Ruft eine Enumerable von Namen der zu importierenden Eigenschaften ab oder legt sie fest.
        /// </summary>
        /// <value>
        /// Gibt der Wert <c>null</c> an, werden alle Spalten der Ziel-Datenklasse importiert.
        /// </value>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only")]
        public ICollection<string>? MemberNames { get; set; }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob nur <see cref="DataMemberAttribute"/>-annotierte Eigenschaften
        /// einzulesen sind, falls keine <see cref="ExcelImportAttribute"/>-Annotationen vorhanden
        /// sind.
        /// </summary>
        public bool ForceRequiredDataMembers { get; set; }

        /// <summary>
        /// Ruft einen Delegat ab oder legt ihn fest, der beim Auftreten von Fehlern beim Einlesen aufgerufen werden soll.
        /// </summary>
        public Action<int, Exception?>? OnError { get; set; }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob fehlerhafte Zeilen trotzdem importiert werden sollen, oder legt ihn fest.
        /// </summary>
        /// <remarks>
        /// Ist <see cref="OnError"/> nicht gesetzt, wird dies ignoriert.
        /// </remarks>
        public bool ImportErroneousRows { get; set; }

        /// <summary>
        /// Called from the readers' finally blocks. The flag is reset first, so a repeated call
        /// does nothing; clearing SheetReader and FileReader afterward lets a later run open them
        /// again.
        /// </summary>
        /// <summary>
        /// Opens what the import reads from: the sheet (named or first) of the given reader, file
        /// or stream, or the text rows of the given text, stream or file.
        /// </summary>
        internal void CompleteParameters()
        {
            if (ImportSource == ExcelImportSource.Text) {
                if (TextRows == null) {
                    var text = Text
                        ?? (Stream != null ? new StreamReader(Stream).ReadToEnd()
                        : Filename != null ? File.ReadAllText(Filename)
                        : throw new InvalidOperationException(ComponentErrors.ExcelImportFilenameRequired));
                    TextRows = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
                }
                return;
            }

            if (SheetReader != null) {
                return;
            }

            if (FileReader == null) {
                FileReader = Stream != null ? new ExcelFileReader(Stream)
                    : Filename != null ? new ExcelFileReader(Filename)
                    : throw new InvalidOperationException(ComponentErrors.ExcelImportFilenameRequired);
                mustDisposeFileReader = true;
            }

            SheetReader = SheetName == null ? FileReader.Sheets.First() : FileReader[SheetName];
        }

        internal void Close()
        {
            if (mustDisposeFileReader) {
                mustDisposeFileReader = false;
                FileReader?.Dispose();
                SheetReader = null;
                FileReader = null;
            }
        }
    }
}
