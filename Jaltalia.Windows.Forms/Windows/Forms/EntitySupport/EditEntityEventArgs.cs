/*
 * Carries one edit request: the entity, its type, the layout, and whether the form is modal or
 * always read-only. It derives from CancelEventArgs, so a handler can cancel the request, and it
 * can also change any property except the parameter dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaltalia.Internal;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    public sealed class EditEntityEventArgs : CancelEventArgs
    {
        public EditEntityEventArgs(Type entityType, IGuiEditable entity, string layout, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters)
        {
            EntityType = entityType;
            Entity = entity;
            Layout = layout;
            ShowModal = showModal;
            IsAlwaysReadOnly = isAlwaysReadOnly;
            // A null dictionary is replaced by an empty one, so handlers can add entries without
            // checking for null.
            EditParameters = editParameters ?? new Dictionary<string, object>();
        }

        public Type EntityType { get; set; }

        /// <summary>
        /// Is the entity to edit. May also be a collection.
        /// </summary>
        public IGuiEditable Entity { get; set; }

        public string Layout { get; set; }
        public bool ShowModal { get; set; }
        public bool IsAlwaysReadOnly { get; set; }
        public IDictionary<string, object> EditParameters { get; }
    }
}
