/*
 * Answers message-box requests without showing any UI, so callers get an answer at once. The
 * button-based overload derives a result from the button set and the default button. The
 * decision-based overload hands back the supplied default decision. In both, text, caption, icon
 * and owner play no part in the answer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Jaltalia.Reflection;

namespace Jaltalia.Message
{
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    public partial class DefaultResultMessageProvider : MessageProviderBase
    {
        public override JaltaliaDialogResult Show(string text, string caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, Icon? specialIcon)
        {
            // Only the button set and the default button feed the result; the text, caption and
            // icons passed in are not looked at.
            return GetDefaultDialogResult(buttons, defaultButton);
        }

        public override TDecision Show<TDecision>(string text, string caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen, IntPtr? owner, Icon? specialIcon)
        {
            // The caller's default decision comes back unchanged, so the result is whatever the
            // caller would have treated as its fallback.
            return defaultDecision;
        }

        private static JaltaliaDialogResult GetDefaultDialogResult(JaltaliaMessageButtons buttons, JaltaliaMessageDefaultButton button)
        {
            // A single-button Ok set has only one possible answer, so the default button is
            // ignored there. Every other set delegates to a helper for that set. A value outside
            // these six cases raises the exception built by SwitchClauseDefaultError.
            return buttons switch
            {
                JaltaliaMessageButtons.AbortRetryIgnore => GetDialogResultForAbortRetryIgnore(button),
                JaltaliaMessageButtons.Ok => JaltaliaDialogResult.Ok,
                JaltaliaMessageButtons.OkCancel => GetDialogResultForOkCancel(button),
                JaltaliaMessageButtons.RetryCancel => GetDialogResultForRetryCancel(button),
                JaltaliaMessageButtons.YesNo => GetDialogResultForYesNo(button),
                JaltaliaMessageButtons.YesNoCancel => GetDialogResultForYesNoCancel(button),
                _ => throw BasicExceptionBuilder.SwitchClauseDefaultError(buttons),
            };
        }
    }
}
