namespace Zaltenor.Mail
{
    public enum BodyType { PlainText, Html, Rtf }

    public enum AttachmentType { DataObject, MapiAttachment, Unknown }

    public enum MailFileFormat { Unknown, Eml, Emlx, Msg, Mbox, Disk, Outlook, Mht, Pst }
}
