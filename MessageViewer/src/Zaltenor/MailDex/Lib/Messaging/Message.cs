/*
 * Holds a message independent of its file format, filled by MailReaderManager from MIME or Outlook
 * files. To, Cc and Attachments are created with each object and cannot be replaced, so they are
 * never null and readers fill them by adding.
 */
using System;
using System.Collections.Generic;

namespace Zaltenor.MailDex.Lib.Messaging
{
    public class MessageAddress
    {
        public MessageAddress(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
    }

    public class MessageAttachment
    {
        public string Name { get; set; }
        /// <summary>
        /// The reader sets FileName to the same value as Name. Either one may be null, as may Data.
        /// </summary>
        public string FileName { get; set; }
        public string ContentId { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>A message as read from its file: headers, bodies and attachments.</summary>
    public class Message
    {
        private readonly List<MessageAddress> _to = new List<MessageAddress>();
        private readonly List<MessageAddress> _cc = new List<MessageAddress>();
        private readonly List<MessageAttachment> _attachments = new List<MessageAttachment>();

        /// <summary>
        /// This is null or empty when the file gives no ID, and the viewer then keys the message by
        /// its full path.
        /// </summary>
        public string MessageId { get; set; }
        public string Subject { get; set; }
        public MessageAddress From { get; set; }
        public List<MessageAddress> To { get { return _to; } }
        public List<MessageAddress> Cc { get { return _cc; } }
        /// <summary>The sent time with the sender's offset from UTC, when the message gives one.</summary>
        public DateTimeOffset? Date { get; set; }
        public string TransportHeaders { get; set; }
        public string TextBody { get; set; }
        public string HtmlBody { get; set; }
        /// <summary>
        /// Only the Outlook .msg reader fills this; MIME messages leave it null.
        /// </summary>
        public string RtfBody { get; set; }
        public List<MessageAttachment> Attachments { get { return _attachments; } }
    }
}
