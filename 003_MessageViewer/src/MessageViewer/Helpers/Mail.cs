using System;
using System.IO;

namespace MessageViewer.Helpers
{
    public static class Mail
    {
        public enum FileType { Unknown, Msg, Eml, Emlx }

        /// <summary>The message files the viewer opens, by their extension.</summary>
        public static FileType GetFileType(string path)
        {
            switch ((Path.GetExtension(path ?? string.Empty) ?? string.Empty).ToLowerInvariant())
            {
                case ".msg": return FileType.Msg;
                case ".eml": return FileType.Eml;
                case ".emlx": return FileType.Emlx;
                default: return FileType.Unknown;
            }
        }
    }
}
