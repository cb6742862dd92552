/*
 * Copies a parsed Message's sender, To and Cc recipients, subject and date into a new MailHeader,
 * tagged with the file path and the format its extension gives.
 */
using Zaltenor.Mail;
using Zaltenor.MailDex.Lib.Messaging;

namespace Zaltenor.MV.Mail
{
    public static class MessageToMailHeader
    {
        /// <summary>The header of a message read from the file at path.</summary>
        public static MailHeader Wrap(Message message, string path)
        {
            MailHeader header = new MailHeader();
            header.SourcePath = path;
            header.SourceFormat = Helper.GetFileTypeByExtension(path);
            // A missing subject becomes empty. From stays null when the message has no sender, and
            // SubmitTime stays null when it has no date.
            header.Subject = message.Subject ?? string.Empty;
            if (message.From != null)
                header.From = new MailAddress(message.From.Name, message.From.Address);
            foreach (MessageAddress address in message.To)
                header.To.Add(new MailAddress(address.Name, address.Address));
            foreach (MessageAddress address in message.Cc)
                header.CC.Add(new MailAddress(address.Name, address.Address));
            header.SubmitTime = message.Date;
            return header;
        }
    }
}
