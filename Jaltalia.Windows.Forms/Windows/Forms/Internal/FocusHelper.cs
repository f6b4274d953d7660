/*
 * Defers focusing a control until the application next becomes idle. Only the newest request is
 * kept in a single static slot, so later requests made before the idle tick replace earlier ones.
 * Passing /DisableFocusControlAsync on the command line turns the feature off for the process.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms.Internal;

public static class FocusHelper
{
    private static readonly JaltaliaLog logger = new(typeof(FocusHelper));

    public static bool IsEnabled { get; } = !Environment.GetCommandLineArgs().Any(arg => arg == "/DisableFocusControlAsync");

    private static FocusControlInfo? controlToFocus;

    public static void FocusControlAsync(ContainerControl containerControl, Control control, bool selectAll)
    {
        if (!IsEnabled) return;
        if (containerControl is null)
            throw new ArgumentNullException(nameof(containerControl));
        if (control is null)
            throw new ArgumentNullException(nameof(control));

        // Exchange returns the previous request; the Idle handler is attached only when the slot
        // was empty, so one pending request keeps one subscription.
        if (Interlocked.Exchange(ref controlToFocus, new(containerControl, control, selectAll)) is null)
        {
            Application.Idle += FocusControlAsyncCore;
        }
    }

    private static void FocusControlAsyncCore(object sender, EventArgs e)
    {
        // Unsubscribing before emptying the slot means any request that later finds the slot empty
        // subscribes again for the next idle tick.
        Application.Idle -= FocusControlAsyncCore;
        var focusControlInfo = Interlocked.Exchange(ref controlToFocus, null);

        if (focusControlInfo is null)
            return;

        try
        {
            Control control = focusControlInfo.Control;
            // For a DevExpress TextEdit, the inner MaskBox is what takes focus and selection.
            if (control is TextEdit textEdit) control = textEdit.MaskBox;
            if (control is null) return;
            if (focusControlInfo.ContainerControl.IsDisposed || !focusControlInfo.ContainerControl.Visible) return;

            //Set Focus to TextBox manually
            focusControlInfo.ContainerControl.ActiveControl = control;
            var focused = control.Focus();
            control.Select();

            // Text is selected only when Focus() reported success.
            if (focusControlInfo.SelectAll & focused)
            {
                //Do this after Focus() because some controls would highlight and immediately unhighlight their TextBox (e. g. CheckedListBoxControl).
                SelectionInformation.SelectAll();
            }
        }
        catch (Exception ex) when (!ex.IsFatal())
        {
            logger.Error(nameof(FocusControlAsyncCore), ex);
        }
    }
}
