using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.Internal
{
    /// <summary>
    /// For multi-threaded clients, this interface must first assume that 
    /// Gui elements may be shared amongst different threads.
    /// </summary>
    public interface IGuiEditable
    {
        /// <summary>
        /// NOT part of the public API!!!!
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void AddReadOnlyProperties(ICollection<IMemberInfo> properties);
        /// <summary>
        /// Returns every member of the entity, including read-only ones.
        /// </summary>
        IEnumerable<IMemberInfo> GetAllMembers();
        bool IsReadOnly { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
         event EventHandler DataChanged;

        /// <summary>
        /// Lists registered here get notified when this item is deleted; remove them to stop those
        /// notifications.
        /// </summary>
        void AddWasDeletedListener(IGuiEditableList list);
        void RemoveWasDeletedListener(IGuiEditableList list);

        /// <summary>
        /// Links this entity to another one under the given binding name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetReference(IGuiEditable entity, string bindingName);
    }
}
