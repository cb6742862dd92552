/*
 * Checks the viewer's start and exit: the updater launched by a separate mono process, the main
 * window's items and licence state, zoom, localization texts, and the window and bar layout that
 * exit saves for the next Viewer. Settings live in the static Context, so tests that change them
 * set them back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MessageViewer.GUI;
using MessageViewer.Helpers;
using MessageViewer.License;
using Xunit;

namespace MessageViewer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRunsTheUpdaterSilently()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string updaterLog = Path.Combine(folder, "MessageViewer.Updater.log");
            // The old log is removed so only this start can create it. The wait runs up to 300
            // times 100 ms, thirty seconds, and the process is killed either way.
            File.Delete(updaterLog);
            using (Process viewer = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "MessageViewer.exe") + "\"") { UseShellExecute = false }))
            {
                for (int i = 0; i < 300 && !File.Exists(updaterLog); i++)
                    System.Threading.Thread.Sleep(100);
                viewer.Kill();
            }
            // The updater must have been started with /silent as its only argument.
            Assert.Equal("/silent", File.ReadAllText(updaterLog).Trim());
        }

        [Fact]
        public void TheMainWindowShowsItsMenusAndBarsTheCopyIsExpiredAndActivationIsRefused()
        {
            using (Viewer viewer = new Viewer())
            {
                foreach (string caption in new[] { "&File", "&View", "&Help", "&Open", "&Print", "Go", "Ready" })
                    Assert.Contains(viewer.Items, i => i.Text == caption);
                // Print stays disabled while no message is open.
                Assert.False(viewer.Item("&Print").Enabled);
                Assert.Equal(LicType.Expired, LicManager.License);
                // Direct activation against the licence server fails here with an
                // EnvironmentException.
                EnvironmentException refused = Assert.Throws<EnvironmentException>(() => new QLM5LicProtector().Activate("ABCD-EFGH-IJKL-MNOP"));
                Assert.Contains("license server", refused.Message);
            }
            // The history file is deleted after the viewer closes, so only Done can write it
            // again.
            File.Delete(Path.Combine(Folder.DataFolder, Properties.Resources.HistoryFile));
            Context.Done();
            Assert.True(File.Exists(Path.Combine(Folder.DataFolder, Properties.Resources.HistoryFile)));
        }

        [Fact]
        public void TheZoomSliderSetsTheViewsZoomFactor()
        {
            using (Viewer viewer = new Viewer())
            {
                DevExpress.XtraEditors.ZoomTrackBarControl slider = viewer.Items.OfType<ToolStripControlHost>()
                    .Select(h => h.Control).OfType<DevExpress.XtraEditors.ZoomTrackBarControl>().Single();

                // A slider value of 15 must give a zoom of 1.5 in both the view and the web
                // control, compared to three decimals.
                slider.Value = 15;

                Assert.Equal(1.5, viewer.View.ZoomFactor, 3);
                Assert.Equal(1.5, viewer.Web.ZoomFactor, 3);
            }
        }

        [Fact]
        public void TextsSavedToALocalizationFileLoadBackWhole()
        {
            string file = Path.Combine(Path.GetTempPath(), "texts-" + Guid.NewGuid().ToString("N") + ".txt");
            // The texts are read from the static fields through reflection before saving.
            string[] texts = LiteLocalizer.Fields.Select(f => (string)f.GetValue(null)).ToArray();
            LiteLocalizer.Save(file);
            // Two fields are emptied so that Load must restore them; the whole list is then
            // compared in order.
            LiteLocalizer.Form_FileAssoc_Question = LiteLocalizer.TextRegFail = string.Empty;

            LiteLocalizer.Load(file);

            Assert.Equal(texts, LiteLocalizer.Fields.Select(f => (string)f.GetValue(null)));
        }

        [Fact]
        public void ExitSavesTheWindowAndTheBarLayoutThatTheNextStartRestores()
        {
            Context.InitSettings();
            bool wasLocal = Context.Settings.ShowLocalTime;
            // Starting from false means the click below turns local time on, and the next Viewer
            // must show it on.
            Context.Settings.ShowLocalTime = false;
            using (Viewer viewer = new Viewer())
            {
                // The bounds are set and the loop pumped so the form has taken them before Exit
                // saves.
                viewer.Form.Bounds = new System.Drawing.Rectangle(40, 50, 700, 500);
                Viewer.Pump();
                viewer.Click("Use local time");
                viewer.Click("E&xit");
                // Exit leaves the form either disposed or hidden.
                Assert.True(viewer.Form.IsDisposed || !viewer.Form.Visible);
            }
            Assert.Equal(FormWindowState.Normal, Context.Settings.MainFormState);
            Assert.Equal(new System.Drawing.Size(700, 500), Context.Settings.MainFormSize);
            using (Viewer next = new Viewer())
            {
                Assert.Equal(new System.Drawing.Size(700, 500), next.Form.Size);
                Assert.Equal(new System.Drawing.Point(40, 50), next.Form.Location);
                Assert.True(Context.Settings.ShowLocalTime);
                Assert.True(next.View.ShowLocalTime);
                Assert.True(((ToolStripMenuItem)next.Item("Use local time")).Checked);
            }
            // The earlier value is restored for the tests that follow.
            Context.Settings.ShowLocalTime = wasLocal;
        }
    }
}
