using System.Windows.Forms;
using DevExpress.XtraEditors;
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
                using var dialog = new ExceptionDialog(new AggregateException(new InvalidOperationException("Disk full")));
                string text = null, shown = null;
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
                string value = "old";
                Ui.When<InputBoxForm>(form =>
                {
                    Ui.Field<TextEdit>(form, "textEdit").Text = "42 apples";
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
                return ((ILogonDialog)dialog).ShowDialog();
            });

            Assert.True(logon.Committed);
            Assert.Equal(("EXAMPLE", "anna", "secret"), (logon.Domain, logon.UserName, logon.Password));
        }
    }
}
