/*
 * Kinds of message body the viewer shows, and the mail file formats it knows.
 */
namespace Zaltenor.Mail
{
    public enum BodyType { PlainText, Html, Rtf }

    public enum MailFileFormat { Unknown, Eml, Emlx, Msg, Mbox, Disk, Outlook, Mht, Pst }
}
