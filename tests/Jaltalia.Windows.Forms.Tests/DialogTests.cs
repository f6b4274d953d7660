/*
 * Drives the library's dialogs through their real controls. Each test runs on the Ui thread. It
 * first registers a Ui.When action that reads controls and clicks a button once the form is
 * visible, then opens the dialog modally; that action is what closes it. Controls are reached
 * through their field names by reflection, so renaming a designer field breaks these tests. Tests
 * that change static settings (the user-caused exception types, the exception-dialog hookup)
 * restore them in finally blocks so later tests see the defaults.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Jaltalia.Message;
using Jaltalia.Security.Internal;
using Jaltalia.Windows.Forms.Dialogs;
using Xunit;

namespace Jaltalia.Windows.Forms.Tests
{
    public sealed class DialogTests
    {
        [Fact]
        public void ExceptionDialogShowsTheInnerMessageAndCloses()
        {
            var (message, details) = Ui.Run(() =>
            {
                // The label is expected to show the inner exception's message, while the details
                // memo still names the outer AggregateException.
                using var dialog = new ExceptionDialog(new AggregateException(new InvalidOperationException("Disk full")));
                string text = null, shown = null;
                // This has to be registered before ShowDialog, which blocks until the form closes;
                // the 50 ms timer fires inside the modal loop.
                Ui.When<ExceptionDialog>(form =>
                {
                    text = Ui.Field<Label>(form, "errorLabel").Text;
                    shown = Ui.Field<MemoEdit>(form, "detailsMemoEdit").Text;
                    Ui.Field<SimpleButton>(form, "closeButton").PerformClick();
                });
                dialog.ShowDialog();
                return (text, shown);
            });

            Assert.Equal("Disk full", message);
            Assert.Contains("AggregateException", details);
        }

        [Fact]
        public void InputBoxReturnsTheTypedValueWithOk()
        {
            var (result, value) = Ui.Run(() =>
            {
                // The value is passed by ref: "old" is replaced by the typed text once OK is
                // pressed.
                string value = "old";
                Ui.When<InputBoxForm>(form =>
                {
                    Ui.Field<TextEdit>(form, "textEdit").Text = "42 apples";
                    // For OkCancel, button1 is the OK button.
                    Ui.Field<SimpleButton>(form, "button1").PerformClick();
                });
                var result = InputBoxForm.ShowDialog("How many?", "Count", "Amount", JaltaliaMessageButtons.OkCancel, JaltaliaMessageIcon.Question, ref value);
                return (result, value);
            });

            Assert.Equal(JaltaliaDialogResult.Ok, result);
            Assert.Equal("42 apples", value);
        }

        [Fact]
        public void LogonDialogReturnsTheEnteredCredentials()
        {
            var logon = Ui.Run(() =>
            {
                using var dialog = new XtraLogonDialog();
                Ui.When<XtraLogonDialog>(form =>
                {
                    Ui.Field<TextEdit>(form, "edUsername").Text = "anna";
                    Ui.Field<TextEdit>(form, "edPassword").Text = "secret";
                    Ui.Field<TextEdit>(form, "edLogonDomain").Text = "EXAMPLE";
                    Ui.Field<SimpleButton>(form, "btnOK").PerformClick();
                });
                // The cast selects the interface's ShowDialog, which returns logon information
                // instead of a DialogResult.
                return ((ILogonDialog)dialog).ShowDialog();
            });

            Assert.True(logon.Committed);
            // The expected tuple follows the order Domain, UserName, Password.
            Assert.Equal(("EXAMPLE", "anna", "secret"), (logon.Domain, logon.UserName, logon.Password));
        }

        [Fact]
        public void UserCausedErrorShowsOkInsteadOfDetails()
        {
            // Listing FormatException marks it as caused by the user; the call without arguments
            // at the end restores the default.
            ExceptionExtensions.Initialize(new[] { typeof(FormatException) });
            try
            {
                var (okVisible, detailsVisible, result) = Ui.Run(() =>
                {
                    using var dialog = new ExceptionDialog(new FormatException("Not a date"));
                    bool ok = false, details = true;
                    Ui.When<ExceptionDialog>(form =>
                    {
                        // A user-caused error shows the OK group and hides the details group.
                        ok = Ui.Field<LayoutControlGroup>(form, "okLayoutControlGroup").IsVisible();
                        details = Ui.Field<LayoutControlGroup>(form, "detailsLayoutControlGroup").IsVisible();
                        Ui.Field<SimpleButton>(form, "okButton").PerformClick();
                    });
                    var shown = dialog.ShowDialog();
                    return (ok, details, shown);
                });

                Assert.True(okVisible);
                Assert.False(detailsVisible);
                // The OK button closes the dialog with DialogResult.Ignore.
                Assert.Equal(DialogResult.Ignore, result);
            }
            finally
            {
                ExceptionExtensions.Initialize();
            }
        }

        [Fact]
        public void DetailsButtonOpensTheDetailsBelowTheMessage()
        {
            var (before, after) = Ui.Run(() =>
            {
                using var dialog = new ExceptionDialog(new InvalidOperationException("Disk full"));
                int closed = 0, open = 0;
                Ui.When<ExceptionDialog>(form =>
                {
                    // The heights before and after the details click show whether the form grew to
                    // make room for the details.
                    closed = form.Height;
                    Ui.Field<SimpleButton>(form, "detailsButton").PerformClick();
                    open = form.Height;
                    Ui.Field<SimpleButton>(form, "closeButton").PerformClick();
                });
                dialog.ShowDialog();
                return (closed, open);
            });

            Assert.True(after > before, $"{before} -> {after}");
        }

        [Theory]
        [InlineData(JaltaliaMessageButtons.OkCancel, "button2", JaltaliaDialogResult.Cancel)]
        [InlineData(JaltaliaMessageButtons.YesNoCancel, "button1", JaltaliaDialogResult.Yes)]
        [InlineData(JaltaliaMessageButtons.YesNoCancel, "button3", JaltaliaDialogResult.Cancel)]
        [InlineData(JaltaliaMessageButtons.AbortRetryIgnore, "button2", JaltaliaDialogResult.Retry)]
        public void InputBoxButtonsGiveTheirResults(JaltaliaMessageButtons buttons, string button, JaltaliaDialogResult expected)
        {
            var result = Ui.Run(() =>
            {
                bool? value = null;
                Ui.When<InputBoxForm>(form => Ui.Field<SimpleButton>(form, button).PerformClick());
                // No value is changed here; only the button's mapping to a result is checked.
                return InputBoxForm.ShowDialog("Ship now?", "Order", null, buttons, JaltaliaMessageIcon.None, ref value);
            });

            Assert.Equal(expected, result);
        }

        [Fact]
        public void InputBoxEditsAFlagWithACheckBox()
        {
            var (result, value) = Ui.Run(() =>
            {
                bool? value = false;
                Ui.When<InputBoxForm>(form =>
                {
                    // When the value is a bool?, the input box edits it through a check box.
                    Ui.Field<CheckEdit>(form, "checkEdit").EditValue = true;
                    Ui.Field<SimpleButton>(form, "button1").PerformClick();
                });
                var result = InputBoxForm.ShowDialog("Express?", "Order", "Express", JaltaliaMessageButtons.YesNo, JaltaliaMessageIcon.Question, ref value);
                return (result, value);
            });

            Assert.Equal(JaltaliaDialogResult.Yes, result);
            Assert.True(value);
        }

        [Fact]
        public void RequiredValueKeepsOkDisabledUntilTextIsTyped()
        {
            var (enabledEmpty, enabledTyped, value) = Ui.Run(() =>
            {
                string value = null;
                bool empty = true, typed = false;
                Ui.When<InputBoxForm>(form =>
                {
                    var ok = Ui.Field<SimpleButton>(form, "button1");
                    // The first click comes while OK is disabled, so the dialog must stay open for
                    // the second click to commit "Anna".
                    empty = ok.Enabled;
                    ok.PerformClick();
                    Ui.Field<TextEdit>(form, "textEdit").EditValue = "Anna";
                    typed = ok.Enabled;
                    ok.PerformClick();
                });
                InputBoxForm.ShowDialog("Name?", "Customer", "Name", JaltaliaMessageButtons.OkCancel, JaltaliaMessageIcon.None, ref value, isResultValueRequired: true);
                return (empty, typed, value);
            });

            Assert.False(enabledEmpty);
            Assert.True(enabledTyped);
            Assert.Equal("Anna", value);
        }

        [Fact]
        public void CanceledLogonGivesNoCredentials()
        {
            var logon = Ui.Run(() =>
            {
                using var dialog = new XtraLogonDialog();
                Ui.When<XtraLogonDialog>(form =>
                {
                    Ui.Field<TextEdit>(form, "edPassword").Text = "secret";
                    // A password is typed and then cancelled, to show that nothing entered leaks
                    // into the result.
                    Ui.Field<SimpleButton>(form, "btnCancel").PerformClick();
                });
                return ((ILogonDialog)dialog).ShowDialog();
            });

            // Cancelling returns the shared Canceled instance itself.
            Assert.Same(LogonInformation.Canceled, logon);
        }

        [Fact]
        public void UnhandledErrorsOpenTheDialogButCancellationsDoNot()
        {
            // Connects the exception dialog to the exception monitor; Reset in the finally block
            // disconnects it.
            ExceptionDialog.Initialize();
            try
            {
                var shown = Ui.Run(() =>
                {
                    var messages = new List<string>();
                    Ui.When<ExceptionDialog>(form =>
                    {
                        messages.Add(Ui.Field<Label>(form, "errorLabel").Text);
                        Ui.Field<SimpleButton>(form, "closeButton").PerformClick();
                    });
                    // The When action fires once and then disposes its timer. If the cancellation
                    // opened a dialog, "Stopped" would be recorded and the second dialog would
                    // never close, so Run would time out.
                    Jaltalia.Diagnostics.ExceptionMonitor.TryHandleException(new OperationCanceledException("Stopped"));
                    Jaltalia.Diagnostics.ExceptionMonitor.TryHandleException(new InvalidOperationException("Printer offline"));
                    return messages;
                });

                Assert.Equal(new[] { "Printer offline" }, shown);
            }
            finally
            {
                ExceptionDialog.Reset();
            }
        }
    }
}
