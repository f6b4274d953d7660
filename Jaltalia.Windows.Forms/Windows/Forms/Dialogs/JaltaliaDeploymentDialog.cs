/*
 * Builds a fixed-size progress dialog in code, with absolute positions for a description label, a
 * progress bar and two text labels. The caller sets the bar's upper bound through the constructor
 * and then pushes updates through the four setters. SetProgress takes an int and the others take a
 * string, so they fit Action<int> and Action<string> handlers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Dialogs
{
    /// <summary>
    /// Progress window of an application update: a description, the overall progress with its text and the text of the
    /// file being loaded.
    /// </summary>
    internal sealed class JaltaliaDeploymentDialog : Form
    {
        private readonly Label descriptionLabel = new Label { Location = new Point(12, 12), Size = new Size(400, 32) };
        private readonly ProgressBar progressBar = new ProgressBar { Location = new Point(12, 50), Size = new Size(400, 20) };
        private readonly Label totalLabel = new Label { Location = new Point(12, 76), Size = new Size(400, 18) };
        private readonly Label currentLabel = new Label { Location = new Point(12, 96), Size = new Size(400, 18) };

        internal JaltaliaDeploymentDialog(string title, string description, int maximum)
        {
            Text = title;
            descriptionLabel.Text = description;
            // Becomes the upper bound that SetProgress clamps to.
            progressBar.Maximum = maximum;
            ClientSize = new Size(424, 124);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without a control box, the title bar offers no button to close the dialog.
            ControlBox = false;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { descriptionLabel, progressBar, totalLabel, currentLabel });
        }

        internal void SetTitle(string title) => Text = title;

        /// <summary>
        /// The value is clamped into [Minimum, Maximum] because ProgressBar.Value throws
        /// ArgumentOutOfRangeException outside that range. With Maximum 100 and the default Minimum
        /// 0, a value of 130 shows as 100 and -5 shows as 0.
        /// </summary>
        internal void SetProgress(int value) => progressBar.Value = System.Math.Max(progressBar.Minimum, System.Math.Min(progressBar.Maximum, value));

        internal void SetTotal(string text) => totalLabel.Text = text;

        internal void SetCurrent(string text) => currentLabel.Text = text;
    }
}
