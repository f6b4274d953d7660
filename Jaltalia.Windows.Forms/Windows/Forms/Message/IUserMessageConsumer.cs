namespace Jaltalia.Windows.Forms.Message
{
    using System.ComponentModel;

    /// <summary>
    /// Consumes <see cref="BindingList{T}" />s of <see cref="UserMessage" />
    /// </summary>
    public interface IUserMessageConsumer
    {
        /// <summary>
        /// Assigns the messages to this instance.
        /// </summary>
        /// <param name="messages">The messages.</param>
        void Initialize(BindingList<UserMessage> messages);

        /// <summary>
        /// Shows the messages.
        /// </summary>
        void ShowMessages();
    }
}
