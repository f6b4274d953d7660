using System;

namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Also IDisposable, so holders must dispose it, not only close the form.
    /// </summary>
    public interface IFormInfo : IDisposable
    {
        /// <summary>
        /// Closes the form.
        /// </summary>
        void CloseForm();
    }
}
