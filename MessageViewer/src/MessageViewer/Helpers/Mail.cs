using Zaltenor.Mail;

namespace MessageViewer.Helpers
{
    public static class Mail
    {
        public enum FileType { Unknown, Msg, Eml, Emlx }

        /// <summary>The message files the viewer opens, by their extension.</summary>
        public static FileType GetFileType(string path)
        {
            switch (Helper.GetFileTypeByExtension(path))
            {
                case MailFileFormat.Msg: return FileType.Msg;
                case MailFileFormat.Eml: return FileType.Eml;
                case MailFileFormat.Emlx: return FileType.Emlx;
                default: return FileType.Unknown;
            }
        }
    }
}
