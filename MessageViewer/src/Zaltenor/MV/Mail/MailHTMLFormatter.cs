using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Zaltenor.Mail;
using Zaltenor.Toys;

namespace Zaltenor.MV.Mail
{
    /// <summary>
    /// Writes a message as an HTML page in a new temp folder and returns the page's full path. The
    /// page's script posts {Key:'mousedown', Value:{X, Y, Href}} when a link is pressed and keeps
    /// attachment links from navigating.
    /// </summary>
    public class MailHTMLFormatter
    {
        private const string Script = @"<script>
document.addEventListener('mousedown', function(event) {
    var link = event.target.closest ? event.target.closest('a') : null;
    if (link) window.chrome.webview.postMessage({ Key: 'mousedown', Value: { X: Math.round(event.clientX), Y: Math.round(event.clientY), Href: link.getAttribute('href') } });
});
document.addEventListener('click', function(event) {
    var link = event.target.closest ? event.target.closest('a') : null;
    if (link && link.getAttribute('href').indexOf('attachment://') == 0) event.preventDefault();
});
</script>";

        public static string FormatMessage(IMailItem mail, bool plainText, string dateFormat, string css, bool showLocalTime)
        {
            string folder = TempFolder.CreateFolder();
            StringBuilder page = new StringBuilder();
            page.Append(HeaderHtml(mail, dateFormat, showLocalTime, true));
            page.Append("<hr/>");
            if (plainText || mail.BodyType != BodyType.Html)
                page.Append("<pre style=\"white-space: pre-wrap\">").Append(WebUtility.HtmlEncode(mail.BodyAsPlainText)).Append("</pre>");
            else
                page.Append(_InlineImages(mail, mail.BodyAsHtml, folder));
            return _Write(folder, page.ToString(), css);
        }

        public static string FormatTransportHeader(IMailItem mail)
        {
            string folder = TempFolder.CreateFolder();
            return _Write(folder, "<pre>" + WebUtility.HtmlEncode(mail.TransportHeader) + "</pre>", null);
        }

        /// <summary>
        /// The header block: From, To, Cc, Subject, the sent time in dateFormat (local time when
        /// asked, else the message's own) and, with links, the attachments.
        /// </summary>
        internal static string HeaderHtml(IMailItem mail, string dateFormat, bool showLocalTime, bool links)
        {
            MailHeader header = mail.Header;
            StringBuilder html = new StringBuilder("<table class=\"header\">");
            _Row(html, "From", header.From == null ? string.Empty : _Address(header.From, links));
            _Row(html, "To", _Addresses(header.To, links));
            if (header.CC.Count > 0)
                _Row(html, "Cc", _Addresses(header.CC, links));
            _Row(html, "Subject", WebUtility.HtmlEncode(header.Subject));
            _Row(html, "Sent", WebUtility.HtmlEncode(FormatTime(header.SubmitTime, dateFormat, showLocalTime)));
            if (links && mail.AttachmentCount > 0)
            {
                StringBuilder attachments = new StringBuilder();
                for (int i = 0; i < mail.AttachmentCount; i++)
                    attachments.AppendFormat("<a href=\"attachment://{0}\">{1}</a>; ", i, WebUtility.HtmlEncode(mail.GetAttachmentFileName(i)));
                _Row(html, "Attachments", attachments.ToString().TrimEnd(' ', ';'));
            }
            return html.Append("</table>").ToString();
        }

        /// <summary>The text of an HTML body: scripts and styles dropped, paragraphs and line breaks kept.</summary>
        internal static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/li|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(Regex.Replace(text, @" *\n *", "\n")).Trim();
        }

        /// <summary>The sent time in the given format: converted to this computer's time, or as the sender's clock showed it.</summary>
        public static string FormatTime(DateTimeOffset? time, string dateFormat, bool showLocalTime)
        {
            if (!time.HasValue)
                return string.Empty;
            DateTime shown = showLocalTime ? time.Value.LocalDateTime : time.Value.DateTime;
            return shown.ToString(dateFormat, CultureInfo.InvariantCulture);
        }

        private static void _Row(StringBuilder html, string name, string value)
        {
            html.AppendFormat("<tr><td><b>{0}:</b></td><td>{1}</td></tr>\n", name, value);
        }

        private static string _Address(MailAddress address, bool links)
        {
            string text = WebUtility.HtmlEncode(address.PackToString());
            if (!links || string.IsNullOrEmpty(address.Address))
                return text;
            return string.Format("<a href=\"mailto:{0}\">{1}</a>", WebUtility.HtmlEncode(address.Address), text);
        }

        private static string _Addresses(MailAddresses addresses, bool links)
        {
            return string.Join("; ", addresses.ConvertAll(a => _Address(a, links)).ToArray());
        }

        /// <summary>Saves the inline images next to the page and points their cid: links at them.</summary>
        private static string _InlineImages(IMailItem mail, string html, string folder)
        {
            for (int i = 0; i < mail.AttachmentCount; i++)
            {
                string cid = mail.GetAttachmentCID(i);
                if (string.IsNullOrEmpty(cid))
                    continue;
                cid = cid.Trim('<', '>');
                if (html.IndexOf("cid:" + cid, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                string file = Path.Combine(folder, "inline" + i + Path.GetExtension(mail.GetAttachmentFileName(i)));
                mail.SaveAttachment(i, file);
                html = Regex.Replace(html, "cid:" + Regex.Escape(cid), new Uri(file).AbsoluteUri, RegexOptions.IgnoreCase);
            }
            return html;
        }

        private static string _Write(string folder, string body, string css)
        {
            string path = Path.Combine(folder, "message.html");
            string style = string.IsNullOrEmpty(css) ? string.Empty : "<style>" + css + "</style>";
            File.WriteAllText(path, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>" + style + Script + "</head><body>\n" + body + "\n</body></html>", Encoding.UTF8);
            return Path.GetFullPath(path);
        }
    }
}
