using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Collections.Generic;
using Jaltalia.Reflection;

namespace Jaltalia.Windows.Forms.Message.Internal
{
    /// <summary>
    /// Dialog whose buttons map one to one onto the values of TDecision, so the enum values are
    /// expected to be 0 to Count-1 in button order.
    /// </summary>
    internal sealed class JaltaliaMessageBoxForm<TDecision> : XtraMessageBoxForm
        where TDecision : struct, Enum
    {
        private readonly Func<IWin32Window, DialogResult> showDialog;

        private TDecision decision;

        internal JaltaliaMessageBoxForm(JaltaliaMessageBoxArgs<TDecision> message)
        {
            // The base keeps the message behind a private setter; the buttons and bounds are made by ShowBox.
            typeof(XtraMessageBoxForm).GetProperty(nameof(Message)).SetValue(this, message);
            showDialog = ShowDialog;
        }

        internal new IList<SimpleButton> Buttons => base.Buttons;
        internal new JaltaliaMessageBoxArgs<TDecision> Message => (JaltaliaMessageBoxArgs<TDecision>)base.Message;
        internal bool CenterScreen { get; set; }

        internal TDecision ShowBox()
        {
            Text = Message.Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;

            // CenterScreen skips owner lookup entirely, so the box never follows a parent window
            // in that mode.
            var owner = CenterScreen ? null : GetOwner();
            if (owner is null)
            {
                ShowInTaskbar = true;
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
            }

            // No normal calls to CreateButtons. Makes setting up decisions easier.
            CreateButtons();

            // Bad: Some overload methods that are used in this bad part are not internal, but there is no alternative.
            this.Invoke("CalcIconBounds");
            this.Invoke("CalcMessageBounds");
            this.Invoke("CalcFinalSizes", false);

            if (owner is Form { TopMost: true })
                TopMost = true;

            // Escape, the close box and the Cancel button all end here and, when the box has a
            // Cancel button, return its tag rather than the last stored decision.
            if (showDialog(owner) == DialogResult.Cancel && CancelButton is not null)
                return (TDecision)((Control)CancelButton).Tag;

            return decision;
        }

        /// <summary>
        /// Owner must not be hidden or minimized as minimized forms are activated immediately. (We may suppress this behaviour, but the risk is to break something.)
        /// A form may be invisible because a ForceClose occurred where minimized forms are then maximized internally and restored back to minimized.
        /// The zero sized form is a dummy form with a parent window and not shown occasionally - for instance WinMerge.
        /// WinForms uses zero sized ownees as dummy parent windows for uncorrelated ownees.
        /// </summary>
        private IWin32Window GetOwner()
        {
            var owner = Message.Owner;
            if (owner is not null)
                return owner;

            var appOwner = Form.ActiveForm;
            // ActiveForm is only used when it belongs to the calling thread, avoiding cross-thread
            // ownership.
            if (appOwner is { InvokeRequired: false })
                owner = appOwner;

            if (owner is null)
                return null;

            if (owner is not Control control || !control.Visible)
                return null;

            var form = control.FindForm();
            // A control outside any form is accepted; a form that is hidden, minimized or lies
            // entirely off the top-left edge is rejected and the box centers on screen.
            return form is null || form.Visible && form.WindowState != FormWindowState.Minimized && form.Right > 0 && form.Bottom > 0 ? owner : null;
        }

        // A replacement for the obsolete SimpleButton creation part in setupButtons.
        protected override void CreateButtons()
        {
            var values = Message.Values;
            base.Buttons = new SimpleButton[values.Count];

            int buttonHeight = 0;

            for (int i = 0; i < Buttons.Count; i++)
            {
                // Creation starts at the default button and wraps, e.g. default 2 of 4 gives order
                // 2,3,0,1, so the default button is created and added first.
                int buttonIndex = (Message.DefaultButtonIndex + i) % Buttons.Count;

                // The button index is cast straight to the enum, so a decision's underlying value
                // equals its button position.
                TDecision decision = (TDecision)(object)buttonIndex;
                var button = new SimpleButton();
                button.LookAndFeel.Assign(LookAndFeel);

                Buttons[buttonIndex] = button;
                button.Tag = decision;
                button.Click += ButtonClick;

                // A decision is recognised as cancel only by its enum name being exactly "Cancel".
                if (decision.ToString() == "Cancel")
                    CancelButton = button;

                button.Text = values[decision];
                var minSize = button.CalcBestSize();
                if (minSize.Width > button.Width)
                    button.Width = minSize.Width;
                // Tracks the tallest best size so every button ends up the same height.
                if (minSize.Height > buttonHeight && minSize.Height > button.Height)
                    buttonHeight = minSize.Height;
                Controls.Add(button);
            }
            if (buttonHeight > 0)
                foreach (var button in Buttons)
                    button.Height = buttonHeight;

            // A single button also acts as cancel, so Escape or the close box still closes the
            // box.
            if (Buttons.Count == 1)
                CancelButton = Buttons[0];

            // Without a cancel button the close box is hidden, forcing the user to pick an
            // explicit decision.
            if (CancelButton is null)
                ControlBox = false;
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            if (sender is null) throw new ArgumentNullException("sender");

            decision = (TDecision)((Control)sender).Tag;
            // Clicking the cancel button reports Cancel, which makes ShowBox return that button's
            // tag; every other button reports OK and the stored decision.
            DialogResult = ReferenceEquals(sender, CancelButton) ? DialogResult.Cancel : DialogResult.OK;
        }
    }
}
