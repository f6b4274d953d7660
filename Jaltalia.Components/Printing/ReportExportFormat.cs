/*
 * Export formats serialized through data contracts by member name. Renaming a member changes its
 * serialized name, and inserting one shifts the implicit numeric values of all later members.
 */
namespace Jaltalia.Printing
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContract(Namespace = PrintingContract.Namespace)]
    [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
    public enum ReportExportFormat
    {
        [EnumMember] Pdf,
        [EnumMember] Html,
        [EnumMember] Mht,
        [EnumMember] Rtf,

        [EnumMember] Xls,
        [EnumMember] Xlsx,

        [EnumMember] Csv,
        [EnumMember] Txt,

        [EnumMember] Image,
        [EnumMember] Xps,
        [EnumMember] Docx
    }
}
