/*
 * Writes the test messages into one temporary folder shared by every test in the process, named
 * with a GUID when the class is first used. The two MIME texts are raw messages kept as constants.
 * Write converts their line endings to CRLF before saving. The .msg builders use MsgKit to save
 * binary message files instead.
 */
using System;
using System.IO;
using System.Text;

namespace MessageViewer.Tests
{
    /// <summary>Message files made for a test, in a folder of its own.</summary>
    public static class Mails
    {
        /// <summary>
        /// Every file of a test run goes here; nothing in this class deletes it.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "viewer-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The message has an HTML part with a link and a remote image, a plain-text alternative
        /// and a text attachment. Tests check both bodies, the header fields and the image request.
        /// </summary>
        public const string Eml = @"From: Alice Example <alice@example.com>
To: Bob Example <bob@example.com>, carol@example.com
Cc: Dave <dave@example.com>
Subject: Quarterly report
Date: Tue, 03 Dec 2024 14:05:09 +0100
X-Route: relay.example
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=""XYZ""

--XYZ
Content-Type: multipart/alternative; boundary=""ALT""

--ALT
Content-Type: text/plain; charset=utf-8

Hello Bob, the plain text.
--ALT
Content-Type: text/html; charset=utf-8

<html><body><p>Hello <b>Bob</b>, the HTML.</p><p><a href=""https://example.com/report"">report</a>
<img src=""https://example.com/logo.png""></p></body></html>
--ALT--
--XYZ
Content-Type: text/plain; name=""notes.txt""
Content-Disposition: attachment; filename=""notes.txt""

These are the notes.
--XYZ--
";

        /// <summary>A message with an attached message, an executable and a picture.</summary>
        public const string WithAttachments = @"From: Alice Example <alice@example.com>
To: Bob Example <bob@example.com>
Subject: Files for you
Date: Wed, 04 Dec 2024 09:00:00 +0000
Message-ID: <outer@example.com>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=""XYZ""

--XYZ
Content-Type: text/html; charset=utf-8

<html><body><p>Write to <a href=""mailto:alice@example.com?subject=Hi"">Alice</a>.</p></body></html>
--XYZ
Content-Type: text/plain; name=""notes.txt""
Content-Disposition: attachment; filename=""notes.txt""

These are the notes.
--XYZ
Content-Type: application/octet-stream; name=""setup.exe""
Content-Disposition: attachment; filename=""setup.exe""
Content-Transfer-Encoding: base64

TVqQAAMAAAAEAAAA
--XYZ
Content-Type: message/rfc822; name=""inner.eml""
Content-Disposition: attachment; filename=""inner.eml""

From: Carol <carol@example.com>
To: Alice Example <alice@example.com>
Subject: The inner message
Message-ID: <inner@example.com>
Content-Type: text/plain

Inner text.
--XYZ--
";

        /// <summary>
        /// The folder is created on demand, and an existing file of the same name is overwritten.
        /// </summary>
        public static string Write(string name, string content)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            // First every CRLF becomes LF, then every LF becomes CRLF, so mixed endings come out
            // as CRLF with no doubled returns.
            File.WriteAllText(path, content.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            return path;
        }

        /// <summary>
        /// The path from the current folder: the viewer reads a command-line argument that starts with '/' as a flag,
        /// so an absolute Unix path is handed over in this form.
        /// </summary>
        public static string Relative(string path)
        {
            // The trailing slash makes MakeRelativeUri treat the current directory as a folder.
            // For example, from /home/u/work a path /tmp/x/a.eml becomes ../../../tmp/x/a.eml.
            // Unescaping turns escapes such as %20 back into characters.
            return Uri.UnescapeDataString(new Uri(Environment.CurrentDirectory + "/").MakeRelativeUri(new Uri(path)).ToString());
        }

        public static string WriteEml(string name = "report.eml")
        {
            return Write(name, Eml);
        }

        /// <summary>Apple Mail's form: the byte length of the message on the first line, then the message, then its property list.</summary>
        public static string WriteEmlx(string name = "report.emlx")
        {
            // The ending is already CRLF, so Write leaves it as it is and the counted bytes match
            // what is saved.
            string message = Eml.Replace("\r\n", "\n").Replace("\n", "\r\n");
            // The count is in UTF-8 bytes, not characters, and the property list follows straight
            // after those bytes.
            return Write(name, Encoding.UTF8.GetByteCount(message) + "\n" + message + "<?xml version=\"1.0\"?><plist><dict/></plist>");
        }

        public static string WriteRtfMsg(string name = "rich.msg")
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            // The message has only an RTF body, saved compressed, so readers take the body from
            // the compressed RTF.
            using (MsgKit.Email email = new MsgKit.Email(new MsgKit.Sender("erin@example.com", "Erin Example"), "Rich text only"))
            {
                email.Recipients.AddTo("frank@example.com", "Frank Example");
                email.BodyRtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 The rich \b body\b0 .\par}";
                email.BodyRtfCompressed = true;
                email.Save(path);
            }
            return path;
        }

        public static string WriteMsg(string name = "outlook.msg")
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            using (MsgKit.Email email = new MsgKit.Email(new MsgKit.Sender("erin@example.com", "Erin Example"), "Budget from Outlook"))
            {
                email.Recipients.AddTo("frank@example.com", "Frank Example");
                email.Recipients.AddCc("gina@example.com", "Gina");
                email.BodyText = "The budget in plain text.";
                email.BodyHtml = "<html><body><p>The budget in <i>HTML</i>.</p></body></html>";
                // A fixed UTC sending time makes the header date predictable.
                email.SentOn = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                // Save is called while the data stream is still open.
                using (MemoryStream data = new MemoryStream(Encoding.ASCII.GetBytes("1,2,3")))
                {
                    email.Attachments.Add(data, "budget.csv");
                    email.Save(path);
                }
            }
            return path;
        }
    }
}
