using System.Drawing;

namespace Jaltalia.Message;

/// <summary>
/// Base class for a message provider.
/// </summary>
public abstract class MessageProviderBase
{
    /// <summary>
    /// Shows a simple message.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    /// <param name="buttons">Buttons displayed on the message.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="defaultButton">Default button.</param>
    /// <param name="specialIcon"><see cref="Icon"/> for <see cref="JaltaliaMessageIcon.Application"/>.</param>
    /// <returns><see cref="JaltaliaDialogResult"/> value.</returns>
    public abstract JaltaliaDialogResult Show(string text, string caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, Icon specialIcon);

    /// <summary>
    /// Shows a message with full options.
    /// </summary>
    /// <param name="text">Text to be shown.</param>
    /// <param name="caption">Caption.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="defaultDecision">Default value.</param>
    /// <param name="centerScreen">If <c>true</c>, the message box is centered on the screen; otherwise it is shown above the parent form.</param>
    /// <param name="owner">Owner.</param>
    /// <param name="specialIcon"><see cref="Icon"/> for <see cref="JaltaliaMessageIcon.Application"/>.</param>
    /// <returns>User's decision.</returns>
    public abstract TDecision Show<TDecision>(string text, string caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen, IntPtr? owner, Icon specialIcon)
        where TDecision : struct, Enum;
}
