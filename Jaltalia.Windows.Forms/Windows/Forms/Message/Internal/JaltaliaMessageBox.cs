using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Internal;
using Jaltalia.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.Message;
using Jaltalia.Windows.Forms.Runtime.TypeConversion;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.Message.Internal;

/// <summary>
/// Wrappers around XtraMessageBox for standard buttons and for enum-defined decision buttons.
/// </summary>
internal static class JaltaliaMessageBox
{
    internal static JaltaliaDialogResult Show(string text, [CanBeNull] string? caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, [CanBeNull] Icon? specialIcon)
    {
        // A special icon takes precedence over the one derived from the icon kind.
        return XtraMessageHelper.ToJaltaliaDialogResult(XtraMessageBox.Show((IWin32Window?)null, text, caption, XtraMessageHelper.MessageBoxButtonsToDialogResults(buttons), specialIcon ?? ToIcon(icon), XtraMessageHelper.MessageBoxDefaultButtonToInt(defaultButton), XtraMessageHelper.ToMessageBoxIcon(icon)));
    }
    
    /// <summary>
    /// Shows a message box to user. This message box will have some buttons defined with
    /// enum <typeparamref name="TDecision"/>.
    /// </summary>
    /// <typeparam name="TDecision">Enum</typeparam>
    /// <param name="text">Text to show</param>
    /// <param name="caption">Caption to show</param>
    /// <param name="icon">Icon to show</param>
    /// <param name="defaultDecision">Default value pressed when user presses ESC</param>
    /// <param name="centerScreen">If <see langword="true"/>, message box is displayed in the center of screen. If <see langword="false"/>, it is displayed in the center of <paramref name="owner"/>.</param>
    /// <param name="owner">If not <see langword="null"/> and <paramref name="centerScreen"/> is <see langword="false"/>, message box is displayed in the center of it.</param>
    /// <param name="specialIcon">Icon to be shown in the message box instead of <paramref name="icon"/>.</param>
    /// <returns>Decision entered by user. <paramref name="defaultDecision"/> if user closes message box.</returns>
    internal static TDecision Show<TDecision>(string text, string? caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen, [CanBeNull] IntPtr? owner, [CanBeNull] Icon? specialIcon)
        where TDecision : struct, Enum
    {
        // The form is disposed once ShowBox returns.
        using var form = CreateForm(text, caption, icon, defaultDecision, owner, specialIcon);

        form.CenterScreen = centerScreen;

        return form.ShowBox();
    }

    internal static JaltaliaMessageBoxForm<TDecision> CreateForm<TDecision>(string text, string? caption, JaltaliaMessageIcon icon, TDecision defaultDecision, IntPtr? owner, [CanBeNull] Icon? specialIcon)
        where TDecision : struct, Enum
    {
        return new(new JaltaliaMessageBoxArgs<TDecision>(text, caption, specialIcon ?? ToIcon(icon), defaultDecision, owner));
    }

    private static Icon ToIcon(JaltaliaMessageIcon icon)
    {
        return XtraMessageHelper.MessageBoxIconToIcon(icon)!;
    }
}

/// <summary>
/// Provides arguments for showing a <see cref="JaltaliaMessageBoxForm{TDecision}"/>.
/// </summary>
/// <typeparam name="TDecision">Enum type to decide valid options</typeparam>
internal sealed class JaltaliaMessageBoxArgs<TDecision> : XtraMessageBoxArgs
    where TDecision : struct, Enum
{
    /// <summary>
    /// One button per value of TDecision, in the order given by the localized converter.
    /// </summary>
    internal JaltaliaMessageBoxArgs(string text, string? caption, Icon icon, TDecision defaultDecision, IntPtr? owner)
    {
        Text      = text;
        Caption   = caption;
        Icon      = icon;
        DefaultDecision = defaultDecision;
        Values    = LocalizedEnumConverter<TDecision>.Current.ValueDictionary;

        // Enum values are cast directly to DialogResult, so the chosen button maps back to the
        // decision through the same numeric value.
        Buttons = Values.Keys.Select(decision => (DialogResult)(object)decision).ToArray();

        if(owner != null)
        {
            // A raw window handle is wrapped so it can serve as the owner window.
            base.Owner = new WindowWrapper(owner.Value);
        }
    }

    /// <summary>
    /// This is the default decision that will be chosen if user presses ESC.
    /// </summary>
    internal TDecision DefaultDecision { get => (TDecision)(object)DefaultButtonIndex; private set => DefaultButtonIndex = (int)(object)value; }
    /// <summary>
    /// Maps each decision to its localized display text.
    /// </summary>
    internal ReadOnlyDictionary<TDecision, string> Values { get; }
}
