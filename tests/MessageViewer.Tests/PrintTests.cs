/*
 * Checks printing. _Records runs a PrintingManager over one message, as the view's Print does, and
 * turns each record's RTF back into plain text so the assertions read the header and body as they
 * would print. UsePlainTextBody chooses the body and ShowLocalTime chooses the time shown. Both
 * tests restore the shared state they change.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MessageViewer.GUI;
using Xunit;
using Zaltenor.Mail;
using Zaltenor.MV.Detail;

namespace MessageViewer.Tests
{
    public class PrintTests
    {
        /// <summary>The text of the records the report gets for the message, as ucMailViewer.Print builds it.</summary>
        private static string[] _Records(IMailItem mail, bool showLocalTime)
        {
            // The format gives a 12-hour time with AM or PM, so a header time of 14:05:09 prints
            // as 02:05:09 PM when local time is off.
            PrintingManager manager = new PrintingManager("MM/dd/yyyy hh:mm:ss tt", showLocalTime);
            manager.Begin();
            manager.AddMail(mail);
            using (RichTextBox rtf = new RichTextBox())
            {
                // One RichTextBox is reused for every record: setting Rtf parses the record, and
                // Text returns its plain text.
                return ((IEnumerable)manager.DataSource).Cast<Zaltenor.MV.Detail.Record>().Select(r => { rtf.Rtf = r.Data; return rtf.Text; }).ToArray();
            }
        }

        private static IMailItem _Read(string path)
        {
            return new Zaltenor.MV.Mail.MessageMailItem(Zaltenor.MailDex.Lib.Util.MailReaderManager.Instance.ReadMessage(path, null), path);
        }

        [Fact]
        public void PrintPreviewsTheHeaderThenTheHtmlTextOrRtfBody()
        {
            string eml = Mails.WriteEml();
            Context.InitSettings();
            bool plain = Context.Settings.UsePlainTextBody;
            try
            {
                Context.Settings.UsePlainTextBody = false;
                string[] html = _Records(_Read(eml), false);
                // There are two records, the header first and the body second.
                Assert.Equal(2, html.Length);
                Assert.Contains("Alice Example <alice@example.com>", html[0]);
                Assert.Contains("12/03/2024 02:05:09 PM", html[0]);
                Assert.Contains("Hello Bob, the HTML.", html[1]);

                Context.Settings.UsePlainTextBody = true;
                Assert.Contains("Hello Bob, the plain text.", _Records(_Read(eml), false)[1]);
                Context.Settings.UsePlainTextBody = false;

                // The expected local time is worked out from the same +01:00 offset, so the test
                // holds in any time zone.
                string local = new DateTimeOffset(2024, 12, 3, 14, 5, 9, TimeSpan.FromHours(1)).LocalDateTime.ToString("MM/dd/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                Assert.Contains(local, _Records(_Read(eml), true)[0]);

                Assert.Contains("The rich body.", _Records(_Read(Mails.WriteRtfMsg()), false)[1]);
            }
            finally
            {
                Context.Settings.UsePlainTextBody = plain;
            }

            using (Viewer viewer = new Viewer())
            {
                Context.OpenMailFile(eml);
                // The only dialog text seen is the file name, and the status bar returns to Ready.
                Assert.Equal(new[] { "report.eml" }, Dialogs.Answer(() => viewer.Click("&Print")));
                Assert.Equal("Ready", viewer.Form.StatusText);
            }
        }

        [Fact]
        public void ThePrintFlagPrintsTheMessageAndCloses()
        {
            string eml = Mails.WriteEml("flag.eml");
            try
            {
                using (Viewer viewer = new Viewer())
                {
                    // /p is the print flag.
                    CommandLine.Init(new[] { "/p", Mails.Relative(eml) });
                    // The post-init handler is invoked directly by reflection, with a null sender,
                    // to run what the start-up event would.
                    Assert.Equal(new[] { "flag.eml" }, Dialogs.Answer(() =>
                        typeof(CommandLine).GetMethod("_Context_EventPostInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty })));
                    Viewer.Pump();
                    Assert.True(viewer.Form.IsDisposed || !viewer.Form.Visible);
                }
            }
            finally
            {
                // Silent and Printing are shared with later tests, so they are cleared whatever
                // happened.
                Context.Silent = false;
                Context.Printing = false;
            }
        }
    }
}
