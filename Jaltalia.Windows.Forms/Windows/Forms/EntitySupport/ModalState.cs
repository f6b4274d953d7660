using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Values for the 'modal' behavior of the form.
    /// </summary>
    public enum ModalState
    {
        /// <summary>
        /// The 'modal' style will automatically be set to the value you provided
        /// using a parameter named ':modal' in your action/invoke message.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// The 'modal' style is set to false. Actually this means that the
        /// application will always be looking for new instances of the window.
        /// If one is found, it gets focus. Otherwise it will be created.
        /// This means that you may not use the form returned by the call.
        /// </summary>
        NonModal = 1,

        /// <summary>
        /// The 'modal' style is set to true.
        /// </summary>
        Modal = 2
    }
}
