using System;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Extensions;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Annotation für einen zu importierenden Wert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExcelImportAttribute : Attribute
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ExcelImportAttribute"/>-Klasse.
        /// </summary>
        /// <param name="isLineNumber">
        /// Gibt an, ob die Eigenschaft die Zeilennummer enthält.
        /// </param>
        /// <param name="ignoreCase">
        /// Gibt an, ob bei der Zeilnenübernahme die Groß-/Kleinschreibung ignoriert werden soll.
        /// </param>
        /// <param name="allowSpecialCharacters">
        /// Gibt an, ob bei der Zeilnenübernahme Satzzeichen usw. ignoriert werden sollen.
        /// </param>
        public ExcelImportAttribute(bool isLineNumber = false, bool ignoreCase = false, bool allowSpecialCharacters = false)
        {
            IsLineNumber = isLineNumber;
            IgnoreCase = ignoreCase;
            AllowSpecialCharacters = allowSpecialCharacters;
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob die Eigenschaft die Zeilennummer enthält.
        /// </summary>
        public bool IsLineNumber { get; }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob bei der Zeilnenübernahme die Groß-/Kleinschreibung
        /// ignoriert werden soll.
        /// </summary>
        public bool IgnoreCase { get; }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob bei der Zeilnenübernahme Satzzeichen usw. ignoriert werden
        /// sollen.
        /// </summary>
        public bool AllowSpecialCharacters { get; }

        /// <summary>
        /// Ruft einen Standard-Instanz der Attribut-Klasse ab.
        /// </summary>
        public static ExcelImportAttribute Default { get; } = new ExcelImportAttribute();
    }
}
