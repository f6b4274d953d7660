using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Jaltalia.Mail.Internal;
using Jaltalia.Mail.Mocks;
using Jaltalia.Test;

namespace Jaltalia.Windows.Forms.Test.Internal
{
   /// <summary>
   /// Captures the mails the application sends through Outlook or SMTP while a coded UI test drives it, instead of
   /// sending them.
   /// </summary>
   internal sealed class CodedUiMailClient : OutlookMailClientMockBase, ISmtpClient
   {
      bool ISmtpClient.TrySend(MailMessage message, StringBuilder errors)
      {
         var copy = new MailMessageDto
         {
            To = message.To.ToString(),
            Subject = message.Subject,
            Body = message.Body,
            Cc = message.CC.Count == 0 ? null : message.CC.ToString(),
            Bcc = message.Bcc.Count == 0 ? null : message.Bcc.ToString(),
            From = message.From?.ToString(),
            ReplyTo = message.ReplyToList.Count == 0 ? null : message.ReplyToList.ToString(),
            IsBodyHtml = message.IsBodyHtml,
         };
         foreach (Attachment attachment in message.Attachments)
         {
            using var content = new MemoryStream();
            long position = attachment.ContentStream.CanSeek ? attachment.ContentStream.Position : 0;
            attachment.ContentStream.CopyTo(content);
            if (attachment.ContentStream.CanSeek)
               attachment.ContentStream.Position = position;
            copy.Attachments[attachment.Name] = content.ToArray();
         }
         Mails.Add(copy);
         return true;
      }

      void ISmtpClient.Close()
      {
      }

      // The client lives for the whole test run and is shared by every mailer.
      public override void Dispose()
      {
      }
   }
}
