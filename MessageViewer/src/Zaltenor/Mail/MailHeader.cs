using System;

namespace Zaltenor.Mail
{
    /// <summary>A link to a message: where it comes from.</summary>
    public class MailLink
    {
        public string SourcePath { get; set; }
        public MailFileFormat SourceFormat { get; set; }
    }

    /// <summary>The header of one message.</summary>
    public class MailHeader : MailLink
    {
        private readonly MailAddresses _to = new MailAddresses();
        private readonly MailAddresses _cc = new MailAddresses();

        public string Subject { get; set; }
        public MailAddress From { get; set; }
        public MailAddresses To { get { return _to; } }
        public MailAddresses CC { get { return _cc; } }
        /// <summary>The sent time as the message gives it, with the sender's offset from UTC.</summary>
        public DateTimeOffset? SubmitTime { get; set; }
    }
}
