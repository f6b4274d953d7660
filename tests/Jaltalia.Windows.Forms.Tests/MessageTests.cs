/*
 * Checks the message-box provider that MessageManager delegates to. The constructor installs
 * MessageBoxMessageProvider before each test. Tests open a message or decision box through
 * MessageManager, find buttons on the XtraMessageBoxForm by their DialogResult or Tag, and check
 * how clicks map back to results. A last test shows that the default provider is refused where a
 * specific one is required.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.ComponentModel;
using Jaltalia.Message;
using Jaltalia.Windows.Forms.Message;
using Xunit;

namespace Jaltalia.Windows.Forms.Tests
{
    public sealed class MessageTests
    {
        public MessageTests() => MessageManager.Initialize(new MessageBoxMessageProvider());

        /// <summary>
        /// Single throws if no button or more than one button matches, so the test fails instead of
        /// clicking the wrong one.
        /// </summary>
        private static SimpleButton Button(Form form, Func<SimpleButton, bool> match) => form.Controls.OfType<SimpleButton>().Single(match);

        [Fact]
        public void MessageBoxReturnsTheClickedButton()
        {
            string shown = null;
            var result = Ui.Run(() =>
            {
                Ui.When<XtraMessageBoxForm>(form =>
                {
                    shown = form.Controls.OfType<Label>().Single().Text;
                    // Clicking the No button should come back as JaltaliaDialogResult.No.
                    Button(form, b => b.DialogResult == DialogResult.No).PerformClick();
                });
                return MessageManager.Show("Delete the order?", "Orders", JaltaliaMessageButtons.YesNo, JaltaliaMessageIcon.Question, JaltaliaMessageDefaultButton.Button1);
            });

            Assert.Equal(JaltaliaDialogResult.No, result);
            Assert.Equal("Delete the order?", shown);
        }

        [Theory]
        [InlineData(SaveChangesDecision.Revert, SaveChangesDecision.Revert)]
        [InlineData(SaveChangesDecision.Cancel, SaveChangesDecision.Cancel)]
        public void DecisionBoxOffersOneButtonPerDecision(SaveChangesDecision clicked, SaveChangesDecision expected)
        {
            int buttons = 0;
            var result = Ui.Run(() =>
            {
                Ui.When<XtraMessageBoxForm>(form =>
                {
                    buttons = form.Controls.OfType<SimpleButton>().Count();
                    // Decision buttons carry their SaveChangesDecision in Tag, and that value is
                    // what gets returned.
                    Button(form, b => Equals(b.Tag, clicked)).PerformClick();
                });
                // Save is the default decision; there are three buttons, one per decision.
                return MessageManager.Show("Save the changes?", "Orders", JaltaliaMessageIcon.Question, SaveChangesDecision.Save);
            });

            Assert.Equal(expected, result);
            Assert.Equal(3, buttons);
        }

        [Fact]
        public void DefaultProviderIsRefusedWhereASpecificOneIsNeeded()
        {
            // Called without arguments, Initialize installs the default provider.
            // CheckInitialized(true) then throws because it requires a specific provider.
            MessageManager.Initialize();

            Assert.Throws<InvalidOperationException>(() => MessageManager.CheckInitialized(true));
        }
    }
}
