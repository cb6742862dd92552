using System.IO;
using System.Text;
using Zaltenor.Mail;
using Zaltenor.Toys;

namespace Zaltenor.MV.Detail
{
    public enum MailHTMLConfiguration { Screen, Printable }

    internal static class MailHTMLHeader
    {
        /// <summary>The message's header block as an HTML file; the printable form has no links.</summary>
        internal static string Save(IMailItem mail, MailHTMLConfiguration configuration, string dateFormat, bool showLocalTime)
        {
            string path = Path.Combine(TempFolder.CreateFolder(), "header.html");
            string header = Mail.MailHTMLFormatter.HeaderHtml(mail, dateFormat, showLocalTime, configuration != MailHTMLConfiguration.Printable);
            File.WriteAllText(path, "<html><body>" + header + "</body></html>", Encoding.UTF8);
            return path;
        }
    }

    /// <summary>One row of the printed report; the header and body records of a message share an ID.</summary>
    internal class Record
    {
        private static int _created;

        internal Record(string data)
        {
            Data = data;
            ID = _created++ / 2;
        }

        public string Data { get; private set; }
        public int ID { get; private set; }
    }
}
