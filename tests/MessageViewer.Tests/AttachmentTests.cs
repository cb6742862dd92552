/*
 * Drives the mail view of a live Viewer the way its page script would, by posting mouse messages
 * into the WebView2, and checks what happens to the attachments and links of the message opened in
 * the constructor. Before the Viewer is built, each test gets a fresh open log whose path goes
 * into XDG_OPEN_LOG. Anything handed to the system opener is written to that log, and _Opened
 * reads it back. Right-button presses are checked through the context menus held in private fields
 * of the view's actions handler, which are reached by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zaltenor.MV.Ribbon;

namespace MessageViewer.Tests
{
    public class AttachmentTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps one test from seeing another test's log, since xUnit
        /// builds a new instance for every test.
        /// </summary>
        private readonly string _openLog = Path.Combine(Mails.Folder, "opened-" + Guid.NewGuid().ToString("N") + ".log");
        private readonly Viewer _viewer;

        public AttachmentTests()
        {
            // This is set before the Viewer exists so the opener it launches sees the path.
            // Because it is process-wide, it also holds for later tests until one of them sets it
            // again.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", _openLog);
            _viewer = new Viewer();
            Context.OpenMailFile(Mails.Write("files.eml", Mails.WithAttachments));
        }

        public void Dispose()
        {
            // Only the viewer is disposed; the open log and the written mails stay in the
            // temporary folder.
            _viewer.Dispose();
        }

        /// <summary>What the page's script posts when a link is pressed: the button, then the link.</summary>
        private void _Press(int button, string href, Form window = null)
        {
            // With no window, the main view is pressed. Otherwise the form must implement
            // IMailDisplayForm, or the cast throws.
            Microsoft.Web.WebView2.WinForms.WebView2 web = window == null ? _viewer.Web : ((IMailDisplayForm)window).WebView2;
            // The two messages go in the order the page script sends them. The tests use 1 for the
            // left button, 2 for the middle and 3 for the right.
            web.ReceiveWebMessage("{\"Key\":\"mouseclick\",\"Value\":{\"Button\":" + button + "}}");
            web.ReceiveWebMessage("{\"Key\":\"mousedown\",\"Value\":{\"X\":10,\"Y\":20,\"Href\":\"" + href + "\"}}");
            // Pumping the message loop lets the handler finish opening files, menus or windows
            // before the caller checks them.
            Viewer.Pump();
        }

        private ContextMenuStrip _Menu(string name)
        {
            // A renamed private field makes GetField return null, and the test then fails with a
            // NullReferenceException instead of an assertion.
            object handler = typeof(MessageViewer.GUI.ucMailViewer).GetField("_webViewActionsHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_viewer.View);
            return (ContextMenuStrip)handler.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
        }

        private string _Opened()
        {
            // The opener may write the log later, so this polls up to 50 times 100 ms, five
            // seconds in all.
            for (int i = 0; i < 50 && !File.Exists(_openLog); i++)
                Thread.Sleep(100);
            // A log still absent after the wait yields an empty string, which is how the tests
            // assert that nothing was opened.
            return File.Exists(_openLog) ? File.ReadAllText(_openLog).Trim() : string.Empty;
        }

        [Fact]
        public void ALeftPressOpensTheAttachmentAnExecutableOnlyAfterTheWarningAndAMessageInItsOwnWindowOnce()
        {
            _Press(1, "attachment://0");
            string opened = _Opened();
            // The opened path is a copy written out of the message, so its content is checked as
            // well as its name.
            Assert.EndsWith("notes.txt", opened);
            Assert.Equal("These are the notes.", File.ReadAllText(opened).Trim());

            // Answering No to the executable warning must keep setup.exe from the opener, which
            // the last assertion confirms.
            Assert.Equal(new[] { LiteLocalizer.Action_OpenAtt_ExeOpenWrn }, Dialogs.Answer(() => _Press(1, "attachment://1"), DialogResult.No));

            _Press(1, "attachment://2");
            // Pressing the same attached message twice must reuse its window, so exactly one form
            // is left in _forms.
            _Press(1, "attachment://2");
            MailFormInNewWindowEx window = MailFormInNewWindowEx._forms.Values.Single();
            Assert.Equal("The inner message", window.Text);
            Assert.Contains("Inner text.", window.WebView2.PageText);
            // The folder the inner message was shown from no longer exists even while its window
            // is open.
            Assert.False(Directory.Exists(Path.GetDirectoryName(window.WebView2.Source.LocalPath)));
            window.Close();
            Assert.Empty(MailFormInNewWindowEx._forms);
            // The log still names notes.txt, so neither the refused executable nor the inner
            // message reached the opener.
            Assert.Equal(opened, _Opened());
        }

        [Fact]
        public void ARightPressShowsTheAttachmentMenuWhoseSaveAsksBeforeOverwritingAndSaveAsTakesAName()
        {
            string folder = Path.Combine(Mails.Folder, "saved-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The attachment actions' private static remembered folder is pointed at the fresh
            // folder, so Save All writes there.
            typeof(Zaltenor.MV.Actions.ActionProcessAttachment).GetField("_lastFolder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder);

            _Press(3, "attachment://1");
            ContextMenuStrip menu = _Menu("_ctxMnuAtt");
            Assert.True(menu.Visible);
            Assert.Equal(new[] { "Open", "Open With...", "Save", "Save As...", "Save All" }, menu.Items.OfType<ToolStripMenuItem>().Select(i => i.Text));
            // Open With... is listed but disabled.
            Assert.False(menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Open With...").Enabled);

            // The default answers let all three attachments be saved; the names are sorted for the
            // comparison.
            Dialogs.Answer(() => menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Save All").PerformClick());
            Assert.Equal(new[] { "inner.eml", "notes.txt", "setup.exe" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));

            // A file of the user's under the same name makes Save ask before it overwrites.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "mine");
            _Press(3, "attachment://0");
            Action save = () => menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Save").PerformClick();
            // The callback runs for each dialog: the folder browser gets OK and the overwrite
            // question gets No, so the file keeps "mine".
            Assert.Equal(new[] { "Browse For Folder", string.Format(LiteLocalizer.Action_OpenAtt_Exists, "notes.txt") },
                Dialogs.Answer(save, form => form.DialogResult = Dialogs.IsMessageBox(form) ? DialogResult.No : DialogResult.OK));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(folder, "notes.txt")));
            // The same steps with Yes let the attachment replace the file.
            Dialogs.Answer(save, form => form.DialogResult = Dialogs.IsMessageBox(form) ? DialogResult.Yes : DialogResult.OK);
            Assert.Equal("These are the notes.", File.ReadAllText(Path.Combine(folder, "notes.txt")).Trim());

            string chosen = Path.Combine(folder, "chosen name.txt");
            // ChooseFile fills the file dialog with a name that holds a space.
            Dialogs.Answer(() => menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Save As...").PerformClick(), form => Dialogs.ChooseFile(form, chosen));
            Assert.Equal("These are the notes.", File.ReadAllText(chosen).Trim());
        }

        [Fact]
        public void ARightPressOnAnAddressCopiesIt()
        {
            _Press(3, "mailto:alice@example.com?subject=Hi");
            ContextMenuStrip menu = _Menu("_ctxMnuEmailAddress");
            Assert.True(menu.Visible);

            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Copy").PerformClick();

            // The copy keeps everything after mailto:, the query included.
            Assert.Equal("alice@example.com?subject=Hi", Clipboard.GetText());
        }

        [Fact]
        public void PressesOutsideTheAttachmentsOrWithTheMiddleButtonDoNothing()
        {
            // None of these may open anything or show a menu: 9 is past the three attachments, the
            // empty index has no number, 99999999999 exceeds an int, the middle button is ignored,
            // and a left press on an address opens nothing.
            _Press(1, "attachment://9");
            _Press(1, "attachment://");
            _Press(1, "attachment://99999999999");
            _Press(2, "attachment://0");
            _Press(1, "mailto:alice@example.com");
            Assert.Equal(string.Empty, _Opened());
            Assert.False(_Menu("_ctxMnuAtt").Visible);
            Assert.False(_Menu("_ctxMnuEmailAddress").Visible);
        }

        [Fact]
        public void AWebLinkIsHandedToTheShellAndTheViewKeepsTheMessage()
        {
            // Navigation to a web address goes to the opener instead, and the view's Source and
            // page text stay those of the message.
            Uri page = _viewer.Web.Source;
            _viewer.Web.CoreWebView2.Navigate("https://example.com/report");

            Assert.Equal("https://example.com/report", _Opened());
            Assert.Equal(page, _viewer.Web.Source);
            Assert.Contains("Files for you", _viewer.Web.PageText);
        }

        [Fact]
        public void RemoteImagesAreReplacedByThePlaceholderUnlessTheyAreToBeShown()
        {
            string path = Mails.WriteEml();
            byte[] placeholder;
            // The expected placeholder is read from the same assembly resource the viewer uses.
            using (Stream resource = typeof(Context).Assembly.GetManifestResourceStream("MessageViewer.Resources.dialog-disable.png"))
            using (MemoryStream bytes = new MemoryStream())
            {
                resource.CopyTo(bytes);
                placeholder = bytes.ToArray();
            }
            // Settings are shared across tests, so the value is kept here and restored in finally.
            bool shown = Context.Settings.DisplayRemoteImages;
            try
            {
                // The option is switched off first, whatever an earlier test left it as.
                if (((ToolStripMenuItem)_viewer.Item("Display remote images")).Checked)
                    _viewer.Click("Display remote images");
                Context.OpenMailFile(path);
                // With images off, the request for the remote logo is answered locally with status
                // 200 and the placeholder's bytes.
                var blocked = _viewer.Web.ResourceResponses["https://example.com/logo.png"];
                Assert.Equal(200, blocked.StatusCode);
                Assert.Equal(placeholder, ((MemoryStream)blocked.Content).ToArray());

                _viewer.Click("Display remote images");
                Assert.True(Context.Settings.DisplayRemoteImages);
                // Once images are shown, the view records no replacement response for that
                // address.
                Assert.Null(_viewer.Web.ResourceResponses["https://example.com/logo.png"]);
            }
            finally
            {
                Context.Settings.DisplayRemoteImages = shown;
            }
        }
    }
}
