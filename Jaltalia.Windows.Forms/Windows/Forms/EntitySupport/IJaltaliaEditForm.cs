using System;
using System.Collections.Generic;
using System.Windows.Forms;

#pragma warning restore CA1724 // Typnamen dürfen mit nicht empfohlenen Namespacenamen nicht kollidieren

namespace Jaltalia.Windows.Forms.EntitySupport
{
    using Jaltalia.Collections.Generic;
    using Jaltalia.Internal;
    using Jaltalia.PersistenceFramework;

    /// <summary>
    /// Represents the core functionality of a Jaltalia edit form.
    /// </summary>
    public interface IJaltaliaEditForm : IJaltaliaForm, IDisposable
    {
        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        DialogResult DialogResult { get; }

        /// <summary>
        ///  Gets a value indicating whether this instance has a fixed layout.
        /// </summary>
        bool HasFixedLayout { get; }

        /// <summary>
        /// Gets the edit parameters.
        /// </summary>
        ParameterDictionary EditParameters { get; }

        /// <summary>
        /// Gets the main view model.
        /// </summary>
        ViewModelBase MainViewModel { get; }

        /// <summary>
        /// Initializes this instance with the specified viewmodel and editing parameters.
        /// </summary>
        /// <param name="mainViewModel">The main viewmodel.</param>
        /// <param name="editParameters">The edit parameters.</param>
        void Initialize(ViewModelBase mainViewModel, IDictionary<string, object> editParameters);

        /// <summary>
        /// Opens the specified entity for edit.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="showModal">A value indicating whether this is a modal or a non-modal form.</param>
        /// <param name="alwaysReadOnly">A value indicating whether the edit form will always be opened in read-only mode.</param>
        void Edit(Type entityType, IGuiEditable entity, bool showModal, bool alwaysReadOnly);

        /// <summary>
        /// Opens the specified entity for edit.
        /// </summary>
        /// <param name="entityTypeName">The Type of the entity.</param>
        /// <param name="entityKey">The entity key.</param>
        /// <param name="showModal">A value indicating whether this is a modal or a non-modal form.</param>
        /// <param name="alwaysReadOnly">A value indicating whether the edit form will always be opened in read-only mode.</param>
        void Edit(string entityTypeName, EntityKey entityKey, bool showModal, bool alwaysReadOnly);

        /// <summary>
        /// Opens the specified entity for edit.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="showModal">if set to <c>true</c> [show modal].</param>
        /// <param name="dataContextMaster">The dataContext master.</param>
        /// <param name="takeDataContextOwnership">if set to <c>true</c> [take over data context ownership].</param>
        void Edit(IGuiEditable entity, bool showModal, ViewModelBase dataContextMaster, bool takeDataContextOwnership);
    }
}
