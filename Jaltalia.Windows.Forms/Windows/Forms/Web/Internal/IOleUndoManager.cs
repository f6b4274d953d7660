/*
 * Managed view of the native OLE undo manager COM interface, found by its GUID and called through
 * IUnknown.
 */
using System.Runtime.InteropServices;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    [ComImport]
    [ComVisible(true)]
    [Guid(@"D001F200-EF97-11CE-9BC9-00AA00608E01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleUndoManager
    {
        void Open(object ParentUndoUnit);

        void Close(object ParentUndoUnit, bool Commit);

        void Add(object UndoUnit);

        void GetOpenParentState(ref int State);

        void DiscardFrom(object UndoUnit);

        void UndoTo(object UndoUnit);

        void RedoTo(object UndoUnit);

        void EnumUndoable(ref object ppEnum);

        void EnumRedoable(ref object ppEnum);

        void GetLastUndoDescription(ref string Description);

        void GetLastRedoDescription(ref string Description);

        void Enable(bool Enable);
    }
}
