using System.Collections.Generic;
using System.Drawing;

namespace Jaltalia.Windows.Forms.Diagnostics.Internal
{
    /// <summary>
    /// interface for operating system specific form-operations
    /// </summary>
    public interface IFormsEnvironmentHelper
    {
        /// <summary>
        /// The information about all attached screens.
        /// </summary>
        IList<Rectangle> AllScreenBounds { get; }

        /// <summary>
        /// Determines whether the object is a comVisible Form
        /// </summary>
        /// <param name="form">The object.</param>
        /// <returns><c>true</c> if the form is a comVisible, otherwise <c>false</c>.</returns>
        bool IsPseudoForm(object form);
    }
}
