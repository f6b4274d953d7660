/*
 * Shows an unhandled exception to the user as a dialog with an error icon, the unwrapped
 * exception's message and, depending on whether the exception counts as user-caused, either a lone
 * OK button or Details/Send/Close buttons with a collapsible read-only text of environment and
 * exception details. The instance fields unexpandedHeight, expandedHeight and detailsVisible are
 * shared by the constructor, SwitchDetails and the resize handler, so each state remembers its own
 * form height. Initialize calls Reset and then attaches static handlers to the application, app
 * domain and task scheduler exception events, which pass exceptions on to ExceptionMonitor. Its
 * UnhandledException event opens this dialog on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.Security;
using Jaltalia.Windows.Forms.Dialogs.Internal;

namespace Jaltalia.Windows.Forms.Dialogs
{
    /// <summary />
    public sealed partial class ExceptionDialog : XtraForm
    {
        /// <summary>
        /// IsIgnoredException matches these types and any type derived from them, and no dialog is
        /// shown for a match.
        /// </summary>
        private static readonly ICollection<Type> ignoredExceptionTypes = new[]
        {
            typeof(OperationCanceledException),
            typeof(SilentAggregateException),
        };

        /// <summary>
        /// The unwrapped exception: its message fills the label and it is the one passed to the
        /// error mail.
        /// </summary>
        private readonly Exception exception;
        /// <summary>
        /// Form height with details collapsed and expanded; expandedHeight stays 0 until the
        /// details have been collapsed or resized once.
        /// </summary>
        private int unexpandedHeight;
        private int expandedHeight;

        /// <summary />
        public ExceptionDialog(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            this.exception = GetInnerException(exception);

            InitializeComponent();

            // The details text is built from the exception as passed, while the label uses the
            // unwrapped one.
            detailsMemoEdit.Text = GetExceptionDetails(exception);
            errorLabel.Text = this.exception.Message;

            iconPictureBox.Image = SystemIcons.Error.ToBitmap();

            var isUserCausedException = this.exception.IsUserCaused();
            // Exactly one of the two button groups is visible.
            okLayoutControlGroup.SetVisible(isUserCausedException);
            detailsLayoutControlGroup.SetVisible(!isUserCausedException);
            // detailsVisible starts true, so this call hides the details memo and collapses the
            // form; when the details group is hidden it returns without changes.
            SwitchDetails();

            Height = MinimumSize.Height;
            AdjustTextHeight();

            // Example: minimum height 200, label preferred height 60 and label minimum height 20
            // give 240.
            var minimalHeight = MinimumSize.Height + errorLabel.PreferredHeight - errorLabel.MinimumSize.Height;
            if (Height < minimalHeight)
            {
                Height = minimalHeight;
            }

            // Recorded after all sizing so that collapsing the details returns to this height.
            unexpandedHeight = Height;
            BringToFront();
        }

        /// <summary>
        /// Measures the label text wrapped at the label's width plus its padding and grows the form
        /// by what exceeds the label's height. Example: text 90 and label 40 add 50. The growth is
        /// capped by the screen height minus the window frame and the OK group.
        /// </summary>
        private void AdjustTextHeight()
        {
            int textHeight;
            using (var graphics = errorLabel.CreateGraphics())
            {
                var size = graphics.MeasureString(errorLabel.Text, errorLabel.Font, errorLabel.Width);
                // Rounds up so a fractional last line is not clipped.
                textHeight = ((int)Math.Ceiling((double)size.Height)) + errorLabel.Padding.Size.Height;
            }

            if (textHeight > errorLabel.Height)
            {
                // Adjust the height to max screen size
                var screenHeight = Screen.FromPoint(errorLabel.PointToScreen(Point.Empty)).Bounds.Height - (Height - ClientSize.Height) - okLayoutControlGroup.Height;
                if (textHeight > screenHeight)
                {
                    textHeight = screenHeight;
                }

                Height += textHeight - errorLabel.Height;
            }
        }

        [SuppressMessage("ReSharper", "ReferenceEqualsWithValueType")]
        private static Exception GetInnerException(Exception exception)
        {
            return exception.WrapWithInnerException(ExceptionExtensions.DefaultUnwrapExceptionTypes);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            SendErrorMail();
            Close();
        }

        internal static bool IsIgnoredException(Exception exception)
        {
            // IsInstanceOfType returns false for null, so a null exception is never ignored.
            return ignoredExceptionTypes.Any(type => type.IsInstanceOfType(exception));
        }

        private void SendErrorMail()
        {
            var mailHelper = new ErrorMailHelper(exception, detailsMemoEdit.Text);
            mailHelper.SendErrorMail();
        }

        internal static ErrorMailHelper CreateMailHelper(Exception exception)
        {
            // Unlike the constructor, the details here are built from the unwrapped exception.
            return new ErrorMailHelper(GetInnerException(exception), GetExceptionDetails(GetInnerException(exception)));
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static string GetExceptionDetails(Exception exception)
        {
            // Header block of user, application, version ("???" when the assembly has none),
            // machine, IP, OS and timestamp, followed by a blank line.
            var result = new StringBuilder(8192)
                .Append("User: ").AppendLine(PermissionContext.UserPrincipalNameWithHost)
                .Append("Application: ").AppendLine(EnvironmentHelper.ApplicationName)
                .Append("Version: ").AppendLine(EnvironmentHelper.MainAssembly.GetName().Version?.ToString() ?? "???")
                .Append("Machine Name: ").AppendLine(EnvironmentHelper.FullMachineName)
                .Append("IP Address: ").AppendLine(EnvironmentHelper.LocalIpAddress)
                .AppendFormat(CultureInfo.CurrentCulture, "Operating System: {0}", Environment.OSVersion).AppendLine()
                .AppendFormat(CultureInfo.CurrentCulture, "Timestamp: {0}", EnvironmentHelper.Now).AppendLine()
                .AppendLine();

            // With a null exception, the text holds only the header and the assembly line.
            if (exception != null)
            {
                exception.WriteTo(result);
            }

            WriteAssembly(EnvironmentHelper.MainAssembly, result);

            return result.ToString();
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static void WriteAssembly(Assembly assembly, StringBuilder result)
        {
            var name = assembly.GetName();

            const string FallbackErrorMessage = "fileVersion not available";

            // The file version is read only for a code base with the file scheme; otherwise, or if
            // the file is missing, the fallback text stays.
            var version = FallbackErrorMessage;
            try
            {
                if (name.EscapedCodeBase?.Length > 0 && new Uri(name.EscapedCodeBase).Scheme == "file")
                {
                    version = FileVersionInfo.GetVersionInfo(IoHelper.GetLocalPath(name.EscapedCodeBase)).FileVersion ?? FallbackErrorMessage;
                }
            }
            catch (FileNotFoundException)
            {
            }

            // A separator, then one line of name, assembly version, file version and code base.
            result.AppendLine("\r\n------------------------------------------------------------------");
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", name.Name, name.Version, version, name.EscapedCodeBase);
        }

        private void detailsButton_Click(object sender, EventArgs e)
        {
            SwitchDetails();
        }

        private void SwitchDetails()
        {
            // In the user-caused layout the details cannot be toggled.
            if (!detailsLayoutControlGroup.IsVisible())
            {
                return;
            }

            detailsVisible = !detailsVisible;
            detailsTextLayoutControlItem.SetVisible(detailsVisible);

            if (detailsVisible)
            {
                // On expanding, remembers the collapsed height, then restores the last expanded
                // height, or adds detailsHeight if none was recorded.
                unexpandedHeight = Height;
                if (expandedHeight == 0)
                {
                    Height += detailsHeight;
                }
                else
                {
                    Height = expandedHeight;
                }
            }
            else
            {
                // On collapsing, remembers the expanded height before returning to the collapsed
                // one.
                expandedHeight = Height;
                Height = unexpandedHeight;
            }

            detailsButton.Image = detailsVisible ? FormImages.ImageUp : FormImages.ImageDown;
        }

        private void ExceptionDialog_Shown(object sender, EventArgs e)
        {
            Activate();

            if (ShouldFocusDefaultButton)
            {
                // The default button is Close when the details group is shown, otherwise OK.
                ActiveControl = detailsLayoutControlGroup.IsVisible() ?
                    (Control)closeButton :
                    okButton;
            }
        }

        private void ExceptionDialog_ResizeEnd(object sender, EventArgs e)
        {
            // A manual resize updates the height of the current state, so later toggles keep the
            // user's size.
            if (detailsTextLayoutControlItem.IsVisible())
            {
                expandedHeight = Height;
            }
            else
            {
                unexpandedHeight = Height;
            }
        }

        private static void HandleExceptionMonitorUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            if (IsIgnoredException(e.Exception))
            {
                return;
            }

            // Runs the handler again on the first open form's thread through BeginInvoke, where
            // InvokeRequired is false and the dialog is shown. With no open forms, the dialog
            // opens on the calling thread.
            if (Application.OpenForms.Count > 0 && Application.OpenForms[0].InvokeRequired)
            {
                Application.OpenForms[0].BeginInvoke(new Action(() => HandleExceptionMonitorUnhandledException(sender, e)));
            }
            else
            {
                using (var dialog = new ExceptionDialog(e.Exception))
                {
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary />
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public static void Initialize(string errorMailReceiver = null, string errorMailSender = null, Type[] userCausedExceptionTypes = null, Func<Exception, bool> isUserCausedException = null)
        {
            // Detaches all handlers and clears the mail settings first, so a repeated call starts
            // from the same state.
            Reset();

            ExceptionExtensions.Initialize(userCausedExceptionTypes, isUserCausedException);
            ErrorMailHelper.MailReceiver = errorMailReceiver;
            ErrorMailHelper.MailSender = errorMailSender;

            ExceptionMonitor.UnhandledException += HandleExceptionMonitorUnhandledException;
            Application.ThreadException += HandleApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += HandleAppDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += HandleTaskSchedulerUnobservedTaskException;
        }

        private static void HandleApplicationThreadException(object sender, ThreadExceptionEventArgs args)
        {
            ExceptionMonitor.TryHandleException(args.Exception);
        }

        private static void HandleAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception; the as cast then passes null.
            ExceptionMonitor.TryHandleException(args.ExceptionObject as Exception);
        }

        private static void HandleTaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marks the exception observed only when the monitor reports it handled.
            if (ExceptionMonitor.TryHandleException(e.Exception))
            {
                e.SetObserved();
            }
        }

        /// <summary />
        public static void Reset()
        {
            ExceptionExtensions.Initialize(null, null);
            ErrorMailHelper.MailReceiver = null;
            ErrorMailHelper.MailSender = null;

            ExceptionMonitor.UnhandledException -= HandleExceptionMonitorUnhandledException;
            Application.ThreadException -= HandleApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException -= HandleAppDomainUnhandledException;
            TaskScheduler.UnobservedTaskException -= HandleTaskSchedulerUnobservedTaskException;
        }

        /// <summary />
        public static bool ShouldFocusDefaultButton { get; set; }

        /// <summary>
        /// Starts true so that the constructor's SwitchDetails call leaves the dialog collapsed.
        /// </summary>
        private bool detailsVisible = true;
        /// <summary>
        /// Pixels added on the first expansion when no expanded height is recorded.
        /// </summary>
        private readonly int detailsHeight = 335;
    }
}
