using System.Windows.Forms;

namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Lets a top-level form react to the main form closing, using the same closing arguments.
    /// </summary>
    public interface ITopLevelForm
    {
        /// <summary>
        /// Called when the main form is closing.
        /// </summary>
        /// <param name="args">The closing event arguments.</param>
        bool MainFormClosing(FormClosingEventArgs args);
    }
}
