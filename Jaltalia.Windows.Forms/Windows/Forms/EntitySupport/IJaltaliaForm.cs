using System;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Represents the core functionality of a Jaltalia form.
    /// </summary>
    public interface IJaltaliaForm : IDisposable
    {
        /// <summary>
        /// Gets or sets the form layout.
        /// This value is the name of the layout persisted in the local file system.
        /// </summary>
        string FormLayout { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a modal form.
        /// </summary>
        bool IsModal { get; }
    }
}
