/*
 * Wraps one parsed Message for the viewer: the constructor copies its ID and builds a MailHeader
 * from it, and the members then read bodies and attachments straight from the held Message. The
 * header constructor reads the file at the header's SourcePath through MailReaderManager, so a
 * read failure throws there. After Dispose swaps in an empty Message, the body reads as empty
 * plain text and there are no attachments, while Header and ToString keep what was captured at
 * construction.
 */
using System;
using System.IO;
using Zaltenor.Mail;
using Zaltenor.MailDex.Lib.Messaging;
using Zaltenor.MailDex.Lib.Util;

namespace Zaltenor.MV.Mail
{
    /// <summary>A message read from its file, as the viewer shows it.</summary>
    public class MessageMailItem : IMailItem
    {
        private Message _message;
        private readonly MailHeader _header;
        private readonly string _messageId;

        public MessageMailItem(Message message, string path)
        {
            _message = message;
            // The ID is kept apart from the Message, so ToString gives the same text after Dispose
            // replaces it.
            _messageId = message.MessageId;
            _header = MessageToMailHeader.Wrap(message, path);
        }

        /// <summary>Reads the message that the header points to.</summary>
        public MessageMailItem(MailHeader header)
            : this(MailReaderManager.Instance.ReadMessage(header.SourcePath, null), header.SourcePath)
        {
        }

        public MailHeader Header { get { return _header; } }

        public BodyType BodyType
        {
            get
            {
                // HTML wins whenever present. RTF is picked only when there is no text body, so a
                // .msg message with both text and RTF bodies shows as plain text.
                if (!string.IsNullOrEmpty(_message.HtmlBody))
                    return BodyType.Html;
                if (string.IsNullOrEmpty(_message.TextBody) && !string.IsNullOrEmpty(_message.RtfBody))
                    return BodyType.Rtf;
                return BodyType.PlainText;
            }
        }

        public string Body
        {
            get
            {
                switch (BodyType)
                {
                    case BodyType.Html: return _message.HtmlBody;
                    case BodyType.Rtf: return _message.RtfBody;
                    default: return BodyAsPlainText;
                }
            }
        }

        /// <summary>The plain-text body, or the text of the HTML body when the message has none.</summary>
        public string BodyAsPlainText
        {
            get
            {
                if (!string.IsNullOrEmpty(_message.TextBody))
                    return _message.TextBody;
                if (!string.IsNullOrEmpty(_message.HtmlBody))
                    return MailHTMLFormatter.HtmlToText(_message.HtmlBody);
                return string.Empty;
            }
        }

        public string BodyAsHtml { get { return _message.HtmlBody; } }

        public string TransportHeader { get { return _message.TransportHeaders ?? string.Empty; } }

        public int AttachmentCount { get { return _message.Attachments.Count; } }

        public string GetAttachmentFileName(int index)
        {
            string name = _message.Attachments[index].FileName;
            // An unnamed attachment gets a 1-based name: index 0 gives "Attachment1". An index
            // outside 0..AttachmentCount-1 throws from the list indexer.
            return string.IsNullOrEmpty(name) ? "Attachment" + (index + 1) : name;
        }

        public string GetAttachmentCID(int index)
        {
            return _message.Attachments[index].ContentId;
        }

        public void SaveAttachment(int index, string path)
        {
            // Null data writes an empty file, and an existing file at path is overwritten.
            File.WriteAllBytes(path, _message.Attachments[index].Data ?? new byte[0]);
        }

        public void SaveBody(string path)
        {
            File.WriteAllText(path, Body ?? string.Empty);
        }

        public void Dispose()
        {
            _message = new Message();
        }

        /// <summary>The message's Internet message ID, else its file: the same message read again gives the same text.</summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(_messageId) ? Path.GetFullPath(_header.SourcePath) : _messageId;
        }
    }
}
