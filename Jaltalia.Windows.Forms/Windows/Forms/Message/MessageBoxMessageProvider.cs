using System;
using System.Drawing;
using Jaltalia.Message;
using Jaltalia.Windows.Forms.Message.Internal;

namespace Jaltalia.Windows.Forms.Message
{
    /// <summary>
    /// Message provider that shows boxes through JaltaliaMessageBox.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class MessageBoxMessageProvider : MessageProviderBase
    {
        public sealed override JaltaliaDialogResult Show(string text, string? caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, Icon? specialIcon)
        {
            return JaltaliaMessageBox.Show(text, caption, buttons, icon, defaultButton, specialIcon);
        }

        /// <summary>
        /// Zeigt eine Nachricht mit einem Formular an.
        /// </summary>
        /// <typeparam name="TDecision">Enum</typeparam>
        /// <param name="text">Der anzuzeigende Text.</param>
        /// <param name="caption">Der anzuzeigende Titel.</param>
        /// <param name="icon">Das zu verwendende Icon.</param>
        /// <param name="defaultDecision">Gibt die default-Antwort an.</param>
        /// <param name="centerScreen">Ist bei <see langword="true"/>, sollte das Formular zentriert am Bildschirm angezeigt werden. Ist <see langword="false"/>, zentriert das Formular in Abhängigkeit von <paramref name="owner"/>.</param>
        /// <param name="owner">Gibt den Owner an. Die MessageBox wird, wenn <paramref name="centerScreen"/> 'false' ist, in Abhängigkeit von diesem Window zentriert.</param>
        /// <param name="specialIcon">Gibt das anzuzeigende Iconfile. Ist dieser Parameter 'null' wird das über <paramref name="icon"/> angegebene Icon verwendet.</param>
        /// <returns>Die festgelege Enumeration der vom Benutzer angeklickten Option.</returns>
        public override TDecision Show<TDecision>(string text, string? caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen, IntPtr? owner, Icon? specialIcon)
        {
            return JaltaliaMessageBox.Show(text, caption, icon, defaultDecision, centerScreen, owner, specialIcon);
        }
    }
}
