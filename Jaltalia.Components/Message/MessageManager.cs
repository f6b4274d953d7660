using System.Drawing;

namespace Jaltalia.Message;

/// <summary>
/// Shows result messages each tier can provide its own message provider.
/// </summary>
public static partial class MessageManager
{
    /// <summary>
    /// Shared by every caller in the process; the last call to either Initialize overload wins, and
    /// a later call replaces the provider for all callers.
    /// </summary>
    static MessageProviderBase messageProvider;

    /// <summary>
    /// Initializes the message provider to use.
    /// </summary>
    /// <param name="messageProvider">Message provider to use.</param>
    public static void Initialize(MessageProviderBase messageProvider)
    {
        // No null check here, so passing null leaves the manager without a provider until
        // Initialize is called again.
        MessageManager.messageProvider = messageProvider;
    }

    /// <summary>
    /// Initializes the default message provider.
    /// </summary>
    public static void Initialize()
    {
        // Falls back to the built-in provider, which CheckInitialized(true) later rejects.
        MessageManager.messageProvider = new DefaultResultMessageProvider();
    }

    /// <summary>
    /// Check whether the message provider has been initialized.
    /// </summary>
    /// <param name="mustBeSpecificProvider">If <c>true</c>, the <see cref="DefaultResultMessageProvider"/> is not accepted.</param>
    /// <exception cref="InvalidOperationException">The message provider has not been initialized.</exception>
    public static void CheckInitialized(bool mustBeSpecificProvider)
    {
        // Reads through the MessageProvider property rather than the field, so any not-initialized
        // check that property makes applies here as well.
        var provider = MessageProvider;
        // Compares the exact type, so a subclass of DefaultResultMessageProvider still passes as a
        // specific provider.
        if (mustBeSpecificProvider && provider.GetType() == typeof(DefaultResultMessageProvider))
        {
            throw new InvalidOperationException(JaltaliaErrors.MessageProviderMustBeSpecific);
        }
    }

    /// <summary>
    /// Show a simple message with no extra caption.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    public static void Show(string text)
    {
        // All shorter overloads funnel into the full overload with an OK button, no icon and the
        // first button as default.
        Show(text, string.Empty, JaltaliaMessageButtons.Ok, JaltaliaMessageIcon.None, JaltaliaMessageDefaultButton.Button1);
    }

    /// <summary>
    /// Show a message with a caption and an OK button.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    public static void Show(string text, string caption)
    {
        Show(text, caption, JaltaliaMessageButtons.Ok, JaltaliaMessageIcon.None, JaltaliaMessageDefaultButton.Button1);
    }

    /// <summary>
    /// Show a message an OK button.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    /// <param name="icon">Icon.</param>
    public static void Show(string text, string caption, JaltaliaMessageIcon icon)
    {
        Show(text, caption, JaltaliaMessageButtons.Ok, icon, JaltaliaMessageDefaultButton.Button1);
    }

    /// <summary>
    /// Show a message with full options.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    /// <param name="buttons">Buttons displayed on the message.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="defaultButton">Default button.</param>
    /// <param name="specialIcon"><see cref="Icon"/> for <see cref="JaltaliaMessageIcon.Application"/>.</param>
    /// <returns><see cref="JaltaliaDialogResult"/> value.</returns>
    /// <exception cref="InvalidOperationException">The message provider has not been initialized.</exception>
    /// <example>
    /// <code>
    /// return MessageManager.Show("Do you really want to finish now?", "Finish",
    ///     JaltaliaMessageButtons.YesNo, JaltaliaMessageIcon.Question, JaltaliaMessageDefaultButton.Button2);
    /// </code>
    /// </example>
    public static JaltaliaDialogResult Show(string text, string caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, Icon specialIcon = null)
    {
        // The dialog result is discarded by the shorter overloads, so only this overload and the
        // generic one report the user's choice.
        return MessageProvider.Show(text, caption, buttons, icon, defaultButton, specialIcon);
    }

    /// <summary>
    /// Show a message with full options.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="defaultDecision">Default <see cref="Enum"/> value.</param>
    /// <param name="centerScreen">If <c>true</c>, the message box is centered on the screen; otherwise it is shown above the parent form.</param>
    /// <param name="owner">Owner.</param>
    /// <param name="specialIcon"><see cref="Icon"/> for <see cref="JaltaliaMessageIcon.Application"/>.</param>
    /// <returns>User's decision.</returns>
    /// <exception cref="InvalidOperationException">The message provider has not been initialized.</exception>
    /// <example>
    /// <code>
    /// return MessageManager.Show("Do you really want to finish now?", "Finish", JaltaliaMessageIcon.Question, Decision.Yes);
    /// </code>
    /// </example>
    public static TDecision Show<TDecision>(string text, string caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen = false, IntPtr? owner = default, Icon specialIcon = null)
        where TDecision : struct, Enum
    {
        // The decision enum type is passed through unchanged; the provider decides which values
        // become buttons and which is returned.
        return MessageProvider.Show(text, caption, icon, defaultDecision, centerScreen, owner, specialIcon);
    }
}
