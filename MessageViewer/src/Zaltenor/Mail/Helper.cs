using System;
using System.IO;

namespace Zaltenor.Mail
{
    public static class Helper
    {
        /// <summary>The format of a file by its extension, case-insensitively.</summary>
        public static MailFileFormat GetFileTypeByExtension(string path)
        {
            switch ((Path.GetExtension(path ?? string.Empty) ?? string.Empty).ToLowerInvariant())
            {
                case ".eml": return MailFileFormat.Eml;
                case ".emlx": return MailFileFormat.Emlx;
                case ".msg": return MailFileFormat.Msg;
                case ".mbox":
                case ".mbx": return MailFileFormat.Mbox;
                case ".pst":
                case ".ost": return MailFileFormat.Pst;
                case ".mht":
                case ".mhtml": return MailFileFormat.Mht;
                default: return MailFileFormat.Unknown;
            }
        }

        /// <summary>Files that hold many messages (mail boxes, Outlook data files).</summary>
        public static bool IsMailContainer(string path)
        {
            return IsMailContainer(GetFileTypeByExtension(path));
        }

        public static bool IsMailContainer(MailFileFormat format)
        {
            return format == MailFileFormat.Mbox || format == MailFileFormat.Pst;
        }

        /// <summary>A single message file the viewer opens (the second argument is not used).</summary>
        public static bool IsMailFile(string path, bool checkContent)
        {
            MailFileFormat format = GetFileTypeByExtension(path);
            return format == MailFileFormat.Eml || format == MailFileFormat.Emlx || format == MailFileFormat.Msg;
        }

        public static bool IsMHT(IMailItem mail)
        {
            return mail.Header.SourceFormat == MailFileFormat.Mht;
        }

        /// <summary>A message of a container file; containers are not read here.</summary>
        public static IMailItem GetMailFromHeader(MailHeader header)
        {
            throw new NotSupportedException("Messages inside mail containers cannot be opened: " + header.SourcePath);
        }
    }
}
