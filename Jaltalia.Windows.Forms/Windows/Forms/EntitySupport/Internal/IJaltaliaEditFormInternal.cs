using System;
using System.Windows.Forms;

#pragma warning restore CA1724 // Typnamen dürfen mit nicht empfohlenen Namespacenamen nicht kollidieren

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    /// <summary>
    /// Represents the core functionality of an edit form.
    /// </summary>
    internal interface IJaltaliaEditFormInternal : IJaltaliaEditForm, IJaltaliaForm, ITopLevelForm
    {
        /// <summary>
        /// Gets or sets a value indicating whether the form is disposed automatically after being shown as a dialog.
        /// </summary>
        bool AutoDisposeAfterShowDialog { get; set; }

        /// <summary>
        /// Shows the this instance.
        /// </summary>
        /// <param name="showModal">if set to <c>true</c> this instance is shown modal.</param>
        /// <exception cref="Exception">The form is not prepared to display.</exception>
        void Show(bool showModal);

        /// <summary>
        /// Determines whether data preload action is running.
        /// </summary>
        bool IsLoadingRootEntity { get; }
    }
}
