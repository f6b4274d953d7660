using System;
using System.ComponentModel;

namespace Jaltalia.Internal
{
    /// <summary>
    /// For multi-threaded clients, this interface must first assume that 
    /// Gui elements may be shared amongst different threads.
    /// </summary>
    public interface IGuiEditableList
    {
       /// <summary>
       /// Read-only state in the GUI, separate from IGuiEditable.IsReadOnly.
       /// </summary>
       bool IsReadOnlyInGui { get; set; }

       event EventHandler DataChanged;

        bool HasErrors { get; }

        /// <summary>
        /// Called when a contained item is deleted, matching the item's listener registration.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void HandleItemDeleted(IGuiEditable item);
    }
}
