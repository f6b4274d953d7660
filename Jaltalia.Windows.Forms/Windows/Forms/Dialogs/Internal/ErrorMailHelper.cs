/*
 * Builds an error report mail from an exception and a details text and sends it through one of
 * three mailers. SendErrorMail first captures a screenshot and schedules its file for deletion. It
 * then picks Outlook when available, the shell mailer when the sender or receiver address is
 * blank, and SMTP otherwise. Sending, Outlook detection and screenshot capture all go through
 * delegate fields, so every path ends in the same sendMail call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Jaltalia.Diagnostics;
using Jaltalia.Mail;

using static System.IO.File;
using static System.TimeSpan;

namespace Jaltalia.Windows.Forms.Dialogs.Internal
{
    internal sealed class ErrorMailHelper
    {
        #region Constructors and destructors

        internal ErrorMailHelper(Exception exception, string details)
        {
            this.exception = exception;
            this.details = details;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Deletion is scheduled before the mail is sent, so this delay must outlast the time the
        /// mailer needs to read the screenshot attachment.
        /// </summary>
        private static TimeSpan deleteFileWaitTime = FromMinutes(1);

        /// <summary>
        /// Static and shared by all instances; a blank value here or in MailSender selects the
        /// shell mailer when Outlook is unavailable.
        /// </summary>
        internal static string MailReceiver { get; set; }

        internal static string MailSender { get; set; }

        /// <summary>
        /// Every send path hands its configured mailer to this delegate; by default it just calls
        /// Send.
        /// </summary>
        private Action<MailerBase> sendMail = delegate (MailerBase mailer) { mailer.Send(); };
        private Func<bool> isOutlookAvailable = delegate { return OutlookMailer.IsOutlookAvailable; };
        private Func<string> createScreenshot = delegate { return FormExtensions.CreateScreenshot(true); };
        private readonly Exception exception;
        private readonly string details;

        #endregion

        #region Methods

        internal void SendErrorMail()
        {
            var screenshot = createScreenshot();
            if (!screenshot.IsNullOrEmpty())
            {
                // Not awaited: the delete runs in the background after deleteFileWaitTime, so the
                // file still exists while the mailer below attaches it.
                DeleteFileSilentAsync(screenshot);
            }

            if (isOutlookAvailable())
            {
                SendViaOutlook(screenshot);
            }
            else if (MailSender.IsNullOrWhiteSpace() || MailReceiver.IsNullOrWhiteSpace())
            {
                SendViaShell();
            }
            else
            {
                SendViaSmtp(screenshot);
            }
        }

        private static void DeleteFileSilentAsync(string file)
        {
            ExceptionMonitor.TryAsync(async () =>
            {
                await Task.Delay(deleteFileWaitTime).ConfigureAwait(continueOnCapturedContext: false);
                // The file may already be gone; a locked file or access error is swallowed below,
                // leaving the file in place without raising.
                if (Exists(file))
                {
                    try
                    {
                        Delete(file);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }
            });
        }

        private void SendViaSmtp(string screenshot)
        {
            // Disposed when the method returns, after sendMail has finished.
            using var mailer = new SmtpMailer
                               {
                                   FirstAttachmentFilename = screenshot,
                                   From = MailSender,
                                   To = MailReceiver,
                                   Body = details,
                                   Subject = CreateSubject()
                               };

            sendMail(mailer);
        }

        private string CreateSubject()
        {
            // Subject combines the application name, the exception message and the exception type
            // name.
            return FormMessages.ErrorMailSubject
                               .FormatWith(EnvironmentHelper.ApplicationName, exception.Message, exception.GetType().Name);
        }

        private void SendViaShell()
        {
            var mailer = new ShellExecuteMailer
                         {
                             To = MailReceiver,
                             Body = details,
                             Subject = CreateSubject()
                         };

            sendMail(mailer);
        }

        private void SendViaOutlook(string screenshot)
        {
            // ShowMail is set only for Outlook.
            using var mailer = new OutlookMailer
                               {
                                   FirstAttachmentFilename = screenshot,
                                   To = MailReceiver,
                                   Body = details,
                                   Subject = CreateSubject(),
                                   ShowMail = true
                               };

            sendMail(mailer);
        }

        #endregion
    }
}
