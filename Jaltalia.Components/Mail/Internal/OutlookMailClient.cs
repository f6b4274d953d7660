/*
 * Builds an Outlook mail item through COM automation from an OutlookMailer, filling recipients,
 * subject, body and attachments through dynamic calls. Send either displays or sends the item at
 * once and logs its subject. SendAsync fills the item and returns a task that completes only when
 * a MailItemClosedMonitor reports that the item was sent or cancelled, so the COM wrapper stays
 * undisposed until then.
 */
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Office.Automation.Outlook.Internal;
using Jaltalia.Runtime.InteropServices.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Jaltalia.Mail.Internal
{
    internal sealed class OutlookMailClient : IOutlookMailClient
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(OutlookMailClient));

        public async Task<SendMailResult> SendAsync(OutlookMailer mail)
        {
            var ol = new Office.Automation.Outlook.OutlookApplication();
            using var message = new ComWrapper<object>(ol.ComObject.CreateItem(0));
            dynamic dynamicMessage = message.Instance;
            // Each recipient list becomes one semicolon-separated string.
            dynamicMessage.To = string.Join("; ", mail.To);
            dynamicMessage.CC = string.Join("; ", mail.Cc);
            dynamicMessage.BCC = string.Join("; ", mail.Bcc);
            dynamicMessage.Subject = mail.Subject;
            if (mail.IsBodyHtml)
            {
                dynamicMessage.HTMLBody = mail.Body;
            }
            else
            {
                SetBodyWithOutlookDefaultValues(message.Instance, mail);

            }
            foreach (var attachment in mail.Attachments)
            {
                // HTML mails attach by value at position 0 under the file name, while plain-text
                // mails leave those optional COM arguments as Missing.Value.
                if (mail.IsBodyHtml)
                {
                    dynamicMessage.Attachments.Add(attachment, OutlookAttachmentType.ByValue, 0, Path.GetFileName(attachment));
                }
                else
                {
                    dynamicMessage.Attachments.Add(attachment, Missing.Value, Missing.Value, Missing.Value);
                }
            }

            // Awaiting inside the using scope keeps the message wrapper alive until the monitor
            // reports the outcome.
            return await WaitForCloseAsync(message).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the mail item and either shows it (modal when asked) or sends it straight away.
        /// </summary>
        public void Send(OutlookMailer mail)
        {
            var ol = new Office.Automation.Outlook.OutlookApplication();
            using var message = new ComWrapper<object>(ol.ComObject.CreateItem(0));
            dynamic dynamicMessage = message.Instance;
            dynamicMessage.To = string.Join("; ", mail.To);
            dynamicMessage.CC = string.Join("; ", mail.Cc);
            dynamicMessage.BCC = string.Join("; ", mail.Bcc);
            dynamicMessage.Subject = mail.Subject;
            if (mail.IsBodyHtml)
                dynamicMessage.HTMLBody = mail.Body;
            else
                dynamicMessage.Body = mail.Body;

            foreach (var attachment in mail.Attachments)
            {
                // Unlike SendAsync, attachments here are always added by value with the file name,
                // whatever the body format.
                dynamicMessage.Attachments.Add(attachment, OutlookAttachmentType.ByValue, 0, Path.GetFileName(attachment));
            }

            if (mail.ShowMail)
                dynamicMessage.Display(mail.ShowModal);
            else
                dynamicMessage.Send();

            logger.InfoFormat(LogMessages.OutlookMailCreated, mail.Subject);
        }

        private static Task<SendMailResult> WaitForCloseAsync(ComWrapper<object> message)
        {
            var resultSource = new TaskCompletionSource<SendMailResult>(TaskCreationOptions.None);
            var listener = new MailItemClosedMonitor(message.Instance);

            // A sent item completes the task with that mail item, and a cancelled one completes it
            // with an empty result.
            listener.MailSent += (s, e) => resultSource.SetResult(new SendMailResult(e.MailItem));
            listener.MailCanceled += (s, e) => resultSource.SetResult(new SendMailResult());

            return resultSource.Task;
        }

        private static void SetBodyWithOutlookDefaultValues(object message, OutlookMailer mail)
        {
            try
            {
                // The text is inserted before the existing content of the inspector's Word editor
                // instead of replacing Body, so content Outlook already placed in the item stays.
                dynamic inspector = ((dynamic)message).GetInspector;
                inspector.WordEditor.Range().InsertBefore(mail.Body);
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException || ex is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException || ex is OutOfMemoryException)
            {
                // When the inspector or Word editor cannot be reached, the error is logged and
                // Body is set directly, replacing that content.
                logger.Error("message.GetInspector.WordEditor", ex);
                dynamic dynamicMessage = message;
                dynamicMessage.Body = mail.Body;
            }
        }
    }
}
