using Jaltalia.ComponentModel;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// handler for a command provider
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="monitor">The enumerator of the event-command. The handler must ignore the message completely if the message
    /// was allready handled by some other handler. otherwise, the handler might cancel event dispatching</param>
    /// <exception cref="Jaltalia.ComponentModel.CommandCanceledException">
    /// The command must throw a <see cref="CommandCanceledException"/> if it is unable to complete because of any user decision. e.g.
    /// a command action with three button should throw  a command cancellation, if no, or cancel is pressed.
    /// </exception>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public delegate void CommandEventHandler(object sender, ref object monitor);
}
