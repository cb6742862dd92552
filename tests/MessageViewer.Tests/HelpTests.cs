/*
 * Exercises the Help menu and the services around it: about, buying, registration, release,
 * logging, the update policy, file associations and crash reports. Most tests build a Viewer in
 * this process and answer its modal dialogs through Dialogs.Answer, which returns the texts of the
 * dialogs it saw. Effects are then checked in files, in the registry and in the XDG_OPEN_LOG file
 * written by the opener. The release test runs the program as its own mono process under a
 * separate home folder, so its settings and logs stay apart from this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MessageViewer.GUI;
using MessageViewer.Helpers;
using Microsoft.Win32;
using Xunit;

namespace MessageViewer.Tests
{
    public class HelpTests
    {
        /// <summary>
        /// The search includes nested controls. Single throws if the name is missing or repeated,
        /// which fails the test.
        /// </summary>
        private static T _Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private static string _RunViewer(string home, params string[] args)
        {
            // The arguments are joined with spaces and not quoted, so none may contain a space.
            // UseShellExecute must be false for the Environment entries to take effect.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessageViewer.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            if (home != null)
            {
                start.Environment["HOME"] = home;
                // XDG_CONFIG_HOME is set as well, so the configuration folder lies inside the
                // given home.
                start.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            }
            using (Process viewer = Process.Start(start))
            {
                // After 30 seconds a process that is still running is killed and reported as a
                // string, so the assertion shows which case occurred.
                if (!viewer.WaitForExit(30000))
                {
                    viewer.Kill();
                    return "still running";
                }
                return "exited";
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndTheExpiredLicence()
        {
            using (Viewer viewer = new Viewer())
            {
                string[] labels = null;
                // The callback reads both labels before closing the box with OK. If no dialog
                // appears, labels stays null and indexing it throws.
                Dialogs.Answer(() => viewer.Click("&About"), form =>
                {
                    labels = new[] { "version", "license" }.Select(n => _Find<Control>(form, n).Text).ToArray();
                    form.DialogResult = DialogResult.OK;
                });
                Assert.StartsWith("Version: 4.0.0", labels[0]);
                Assert.Equal("License: Registration has expired", labels[1]);
            }
        }

        [Fact]
        public void BuyNowIsOfferedToAnExpiredCopyAndHandsTheBuyUrlToTheOpener()
        {
            string openLog = Path.Combine(Mails.Folder, "opened-buy-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", openLog);
            using (Viewer viewer = new Viewer())
            {
                // The menu flags are refreshed so BuyNow's Enabled state reflects the expired
                // copy.
                viewer.Form.CheckViewMenuFlags();
                Assert.True(viewer.Item("&BuyNow!").Enabled);
                // No dialog appears; the buy address goes straight to the opener.
                Assert.Empty(Dialogs.Answer(() => viewer.Click("&BuyNow!")));
            }
            // The wait for the opener's log runs after the viewer is disposed.
            for (int i = 0; i < 50 && !File.Exists(openLog); i++)
                Thread.Sleep(100);
            Assert.Equal(Context.Settings.BuyURL, File.ReadAllText(openLog).Trim());
        }

        [Fact]
        public void RegistrationShowsTheLicenceAndBothActivationsAreRefusedByTheServer()
        {
            bool manual = false;
            using (Viewer viewer = new Viewer())
            {
                // Automatic activation is tried first. The setting is shared, so it is set back
                // afterwards.
                Context.Settings.ManualLicenseActivation = false;
                List<string> shown = Dialogs.Answer(() => viewer.Click("&Registration"), form =>
                {
                    // The callback runs for every dialog. Message boxes raised by the registration
                    // clicks are closed with OK, and only the registration form runs the steps
                    // below.
                    if (Dialogs.IsMessageBox(form))
                    {
                        form.DialogResult = DialogResult.OK;
                        return;
                    }
                    Assert.Equal("Trial period is over", _Find<Control>(form, "label1").Text);
                    Assert.False(_Find<Control>(form, "simpleButtonRelease").Enabled);
                    _Find<DevExpress.XtraEditors.TextEdit>(form, "_key_edit").Text = "ABCD-EFGH-IJKL-MNOP";
                    // The first click tries online activation with the typed key, and the server
                    // refuses it.
                    _Find<Button>(form, "_bt_registration").PerformClick();
                    _Find<DevExpress.XtraEditors.CheckEdit>(form, "checkEditManualActivation").Checked = true;
                    // Ticking manual activation must reveal the PC key box.
                    manual = _Find<Control>(form, "textEditPcKey").Visible;
                    _Find<DevExpress.XtraEditors.TextEdit>(form, "_key_edit").Text = "ABCD-EFGH-IJKL-MNOP";
                    _Find<DevExpress.XtraEditors.TextEdit>(form, "textEditPcKey").Text = "PCKEY-1234";
                    _Find<Button>(form, "_bt_registration").PerformClick();
                    // After both refusals, Cancel closes the registration form.
                    form.DialogResult = DialogResult.Cancel;
                });
                Context.Settings.ManualLicenseActivation = false;
                Assert.True(manual);
                // Three dialogs are seen in order: the registration form, then one box for each
                // refused activation.
                Assert.Equal(3, shown.Count);
                Assert.Contains("The license server is not available", shown[1]);
                Assert.StartsWith("Unable to activate application", shown[2]);
            }
        }

        [Fact]
        public void ReleaseRunsWithoutAWindowAndLogsToReleaseLog()
        {
            string home = Path.Combine(Mails.Folder, "home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);

            // /r runs the release with no window, and the process must end within the wait.
            Assert.Equal("exited", _RunViewer(home, "/r"));

            // The log sits in the settings folder under the home's .config and must record a
            // Deactivate step.
            string log = Path.Combine(home, ".config", "Zaltenor, LLC", "MessageViewer", "Logs", "Release.log");
            Assert.Contains("Deactivate", File.ReadAllText(log));
        }

        [Fact]
        public void StartLoggingWritesTheHeaderAndLaterLinesAndOpenLogFileOpensIt()
        {
            string openLog = Path.Combine(Mails.Folder, "opened-log-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", openLog);
            Context.InitSettings();
            Context.Init();
            // A Log made before logging starts: its begin line must still appear in the file once
            // logging starts, as asserted below.
            using (new Log("BeforeLogging"))
            {
            }
            using (Viewer viewer = new Viewer())
            {
                // The private static _post_event_fired is set to true by reflection before the
                // menu items are checked.
                typeof(Context).GetField("_post_event_fired", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
                Assert.False(viewer.Item("Open log &file").Enabled);
                // The start dialog is confirmed through its accept button.
                Dialogs.Answer(() => viewer.Click("&Start logging"), form => ((Button)form.AcceptButton).PerformClick());
                Assert.True(Watcher.LogStarted);
                Assert.False(viewer.Item("&Start logging").Enabled);
                using (Log log = new Log("AfterLogging"))
                    log.Info("a later line");

                string text = File.ReadAllText(Watcher.LogFile);
                // The file opens with a header line of equals signs, followed by the earlier and
                // later lines.
                Assert.StartsWith("=====", text);
                Assert.Contains("BeforeLogging: begin", text);
                Assert.Contains("AfterLogging: a later line", text);

                // The log file's path is handed to the opener.
                viewer.Click("Open log &file");
                for (int i = 0; i < 50 && !File.Exists(openLog); i++)
                    Thread.Sleep(100);
                Assert.Equal(Watcher.LogFile, File.ReadAllText(openLog).Trim());
            }
        }

        [Fact]
        public void TheInstalledUpdatePolicyIsHandedToTheUpdater()
        {
            // A fresh upgrade code on each run keeps updater settings left by an earlier run out
            // of the check.
            string upgradeCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            using (RegistryKey product = Registry.CurrentUser.CreateSubKey(@"Software\" + Path.Combine("Zaltenor, LLC", "MessageViewer Lite")))
            {
                product.SetValue("UPDATE_POLICY", "Auto");
                product.SetValue("UpgradeCode", upgradeCode);
            }

            // NoErrors is switched on only for this run of the updater.
            Updater.NoErrors = true;
            Updater.Run();
            Updater.NoErrors = false;

            // The updater must have written the policy text Auto as the number 2 under its
            // settings for this upgrade code.
            using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(Path.Combine(Path.Combine(@"Software\Caphyon\Advanced Updater", upgradeCode), "Settings")))
                Assert.Equal(2, settings.GetValue("AutoUpdatePolicy"));
        }

        [Fact]
        public void CheckFileAssociationsRegistersMsgAndEmlOnYesAndThenSaysSo()
        {
            // Both class keys are removed first, with false meaning no error if they are absent,
            // so the first check finds them missing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.msg", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.eml", false);
            using (Viewer viewer = new Viewer())
            {
                // Answering Yes registers the types, and the open command quotes both the program
                // path and %1.
                Assert.Equal(new[] { LiteLocalizer.Form_FileAssoc_Question }, Dialogs.Answer(() => viewer.Click("Check file &associations"), DialogResult.Yes));
                using (RegistryKey command = Registry.CurrentUser.OpenSubKey(@"Software\Classes\MessageViewer.eml\shell\open\command"))
                    Assert.Equal("\"" + Folder.GetApplicationPath() + "\" \"%1\"", command.GetValue(null));

                // The second check finds the types registered and only says so.
                Assert.Equal(new[] { LiteLocalizer.Form_FileAssoc_Already }, Dialogs.Answer(() => viewer.Click("Check file &associations")));
            }
        }

        [Fact]
        public void TheCrashReportShowsTheErrorAndSendsItThroughTheMailClient()
        {
            string outbox = Path.Combine(Mails.Folder, "outbox-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outbox);
            // MAPI_OUTBOX points the mail client at a fresh folder, so the sent report is the only
            // file in it.
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            Context.InitSettings();
            string report = null;
            bool checkedToSend = false;
            // The callback keeps the report text and the state of the send box, then presses OK,
            // which sends the report.
            Dialogs.Answer(() => Watcher.ShowCrash(new InvalidOperationException("the viewer broke")), form =>
            {
                report = ((CrashForm)form).Text;
                checkedToSend = _Find<DevExpress.XtraEditors.CheckEdit>(form, "_can_send").Checked;
                _Find<Button>(form, "_button_ok").PerformClick();
            });
            Assert.Contains("the viewer broke", report);
            Assert.Contains("SOFTWARE VERSION", report);
            Assert.Contains("SYSTEM INFORMATION", report);
            Assert.True(checkedToSend);
            string sent = File.ReadAllText(Directory.GetFiles(outbox).Single());
            // The sent file carries the recipient and subject from settings, and the error text.
            Assert.Contains("To: SMTP:" + Context.Settings.CrashReportRecipient, sent);
            Assert.Contains("Subject: " + Context.Settings.CrashReportSubject, sent);
            Assert.Contains("the viewer broke", sent);
        }
    }
}
