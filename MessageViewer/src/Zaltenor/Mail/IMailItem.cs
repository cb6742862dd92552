using System;

namespace Zaltenor.Mail
{
    /// <summary>
    /// One opened message. ToString is unique per message, so that windows and caches can be keyed
    /// by it.
    /// </summary>
    public interface IMailItem : IDisposable
    {
        MailHeader Header { get; }
        BodyType BodyType { get; }
        string Body { get; }
        string BodyAsPlainText { get; }
        string BodyAsHtml { get; }
        string TransportHeader { get; }
        int AttachmentCount { get; }
        string GetAttachmentFileName(int index);
        string GetAttachmentCID(int index);
        void SaveAttachment(int index, string path);
        void SaveBody(string path);
    }
}
