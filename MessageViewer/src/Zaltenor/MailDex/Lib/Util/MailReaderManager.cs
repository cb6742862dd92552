/*
 * Turns a message file into a Message, with the extension picking the parser. A .msg file goes to
 * MsgReader's Outlook storage reader. Any other file is loaded whole and parsed as MIME by
 * MimeKit, with a .emlx file first cut down to its length-prefixed MIME part. Both converters copy
 * the ID, subject, sender, To and Cc recipients, date, raw headers, bodies and attachments into
 * the same Message shape. Any failure reaches the caller as a single InvalidDataException that
 * names the path and keeps the first error inside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Zaltenor.MailDex.Lib.Messaging;
using Storage = MsgReader.Outlook.Storage;

namespace Zaltenor.MailDex.Lib.Util
{
    /// <summary>
    /// Reads a message file: Outlook .msg files through MsgReader, MIME files (.eml, and Apple Mail .emlx,
    /// whose first line gives the length of the MIME message that follows) through MimeKit.
    /// </summary>
    public class MailReaderManager
    {
        /// <summary>
        /// There is one shared instance, and it holds no state.
        /// </summary>
        private static readonly MailReaderManager _instance = new MailReaderManager();

        public static MailReaderManager Instance { get { return _instance; } }

        /// <summary>The second argument is not used.</summary>
        public Message ReadMessage(string path, object options)
        {
            try
            {
                if (string.Equals(Path.GetExtension(path), ".msg", StringComparison.OrdinalIgnoreCase))
                    return _ReadMsg(path);
                byte[] data = File.ReadAllBytes(path);
                if (string.Equals(Path.GetExtension(path), ".emlx", StringComparison.OrdinalIgnoreCase))
                    data = _EmlxContent(data);
                using (MemoryStream stream = new MemoryStream(data))
                    return _ReadMime(MimeMessage.Load(stream));
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("Unable to read the message \"{0}\": {1}", path, ex.Message), ex);
            }
        }

        private static byte[] _EmlxContent(byte[] data)
        {
            int lineEnd = Array.IndexOf(data, (byte)'\n');
            int length;
            // For example, a first line "1024" gives the 1024 bytes after that newline, and Trim
            // drops a trailing carriage return or spaces. If the file is shorter, Take stops at
            // the end of the data, and bytes past the length are left out.
            if (lineEnd < 0 || !int.TryParse(Encoding.ASCII.GetString(data, 0, lineEnd).Trim(), out length))
                throw new FormatException("The file does not start with the length of its message.");
            return data.Skip(lineEnd + 1).Take(length).ToArray();
        }

        private static Message _ReadMime(MimeMessage mime)
        {
            Message message = new Message();
            message.MessageId = mime.MessageId;
            message.Subject = mime.Subject;
            // Only the first From mailbox is kept.
            MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
            if (from != null)
                message.From = new MessageAddress(from.Name, from.Address);
            message.To.AddRange(mime.To.Mailboxes.Select(a => new MessageAddress(a.Name, a.Address)));
            message.Cc.AddRange(mime.Cc.Mailboxes.Select(a => new MessageAddress(a.Name, a.Address)));
            // Date is set only when the header exists, so a message without one keeps null instead
            // of whatever the library reports.
            if (mime.Headers.Contains(HeaderId.Date))
                message.Date = mime.Date;
            // Rebuilds the header block as one "Field: Value" line per header, in file order, each
            // ending in CRLF.
            message.TransportHeaders = string.Concat(mime.Headers.Select(h => h.Field + ": " + h.Value + "\r\n"));
            message.TextBody = mime.TextBody;
            message.HtmlBody = mime.HtmlBody;
            // BodyParts walks the parts of the MIME tree. Text parts not marked as attachments,
            // which hold the bodies, reach continue and are not listed.
            foreach (MimeEntity entity in mime.BodyParts)
            {
                MessagePart attachedMessage = entity as MessagePart;
                MimePart part = entity as MimePart;
                MessageAttachment attachment = new MessageAttachment();
                using (MemoryStream content = new MemoryStream())
                {
                    if (attachedMessage != null)
                    {
                        attachedMessage.Message.WriteTo(content);
                        // An attached message is written whole as MIME. When it has no file name,
                        // it is named from its subject plus ".eml", or "message.eml" when it has
                        // no subject.
                        attachment.Name = attachedMessage.ContentDisposition?.FileName ?? (attachedMessage.Message.Subject ?? "message") + ".eml";
                    }
                    else if (part != null && (part.IsAttachment || (part.ContentId != null && !(part is TextPart))))
                    {
                        // The content is decoded from its transfer encoding, so Data holds the
                        // file's own bytes.
                        part.Content.DecodeTo(content);
                        attachment.Name = part.FileName ?? part.ContentId;
                    }
                    else
                        continue;
                    attachment.Data = content.ToArray();
                }
                attachment.FileName = attachment.Name;
                // The Content-ID is copied for both kinds and is null when the part has none.
                attachment.ContentId = entity.ContentId;
                message.Attachments.Add(attachment);
            }
            return message;
        }

        private static Message _ReadMsg(string path)
        {
            // The storage stays open only while its data is copied into the Message.
            using (Storage.Message msg = new Storage.Message(path))
                return _ReadMsg(msg);
        }

        private static Message _ReadMsg(Storage.Message msg)
        {
            Message message = new Message();
            message.MessageId = msg.Id;
            message.Subject = msg.Subject;
            if (msg.Sender != null)
                message.From = new MessageAddress(msg.Sender.DisplayName, msg.Sender.Email);
            foreach (Storage.Recipient recipient in msg.Recipients)
            {
                MessageAddress address = new MessageAddress(recipient.DisplayName, recipient.Email);
                if (recipient.Type == MsgReader.Outlook.RecipientType.Cc)
                    message.Cc.Add(address);
                else if (recipient.Type == MsgReader.Outlook.RecipientType.To)
                    message.To.Add(address);
            }
            message.Date = msg.SentOn;
            message.TransportHeaders = msg.TransportMessageHeaders;
            message.TextBody = msg.BodyText;
            message.HtmlBody = msg.BodyHtml;
            message.RtfBody = msg.BodyRtf;
            // Attachments come back as plain objects: files and embedded messages are taken, and
            // anything else is skipped.
            foreach (object item in msg.Attachments)
            {
                MessageAttachment attachment = new MessageAttachment();
                Storage.Attachment file = item as Storage.Attachment;
                Storage.Message attachedMessage = item as Storage.Message;
                if (file != null)
                {
                    attachment.Name = file.FileName;
                    attachment.ContentId = file.ContentId;
                    attachment.Data = file.Data;
                }
                else if (attachedMessage != null)
                {
                    using (MemoryStream content = new MemoryStream())
                    {
                        // An embedded message is written into a byte array by its storage object
                        // and named by its FileName. It gets no Content-ID.
                        attachedMessage.Save(content);
                        attachment.Data = content.ToArray();
                    }
                    attachment.Name = attachedMessage.FileName;
                }
                else
                    continue;
                attachment.FileName = attachment.Name;
                message.Attachments.Add(attachment);
            }
            return message;
        }
    }
}
