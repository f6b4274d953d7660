/*
 * Dispatch event sink for document events; Close is bound to dispatch ID 6, while Ignore carries
 * no DispId attribute.
 */
namespace Jaltalia.Office.Automation.Word.Internal
{
    using System.Runtime.InteropServices;

    [Guid("00020A02-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IDocumentEvents2
    {
        void Ignore();

        /// <summary>
        /// triggered on document close.
        /// </summary>
        [DispId(6)]
        void Close();
    }
}
