/*
 * Runs the StartupOptions program and checks the key and option files it writes under the global
 * FirstStartData folder, the install log, and its refusal to write anything when arguments are
 * missing.
 */
using System.IO;
using Xunit;

namespace InstallerActions.Tests
{
    public class StartupOptionsTests
    {
        [Fact]
        public void SavesEveryOptionInTheFirstStartFolderWithTheUiKeyWhenPidKeyIsEmpty()
        {
            using (Installer machine = new Installer())
            {
                // With an empty PIDKEY the UI activation key is saved as the licence key, and the
                // log must announce this without containing the key itself.
                machine.StartupOptions("", "UI-KEY-1");

                string folder = Path.Combine(machine.GlobalSettings, "FirstStartData");
                Assert.Equal("UI-KEY-1", File.ReadAllText(Path.Combine(folder, "PIDKey.txt")));
                string options = File.ReadAllText(Path.Combine(folder, "StartupOptions.txt"));
                Assert.Contains("UserLang:en", options);
                Assert.Contains("SupportWebLink:https://support.example/help", options);
                Assert.Contains("EnableManualBugreportingUI:No", options);
                string log = machine.InstallLog;
                Assert.Contains("The UIACTIVATIONKEY key will be used as License Key option", log);
                Assert.Contains("Flush Zaltenor.PDFPostman.API.StartupOptions complete", log);
                Assert.DoesNotContain("UI-KEY-1", log);
            }
        }

        [Fact]
        public void PidKeyWinsOverTheUiKey()
        {
            using (Installer machine = new Installer())
            {
                // When both keys are given, only the PIDKEY value ends up in PIDKey.txt.
                machine.StartupOptions("PID-KEY-2", "UI-KEY-2");

                Assert.Equal("PID-KEY-2", File.ReadAllText(Path.Combine(machine.GlobalSettings, "FirstStartData", "PIDKey.txt")));
            }
        }

        [Fact]
        public void TooFewArgumentsAreReportedAndNothingIsWritten()
        {
            using (Installer machine = new Installer())
            {
                // Only four arguments are given. Run did not throw, so the program exits with 0,
                // and the settings folder it was told to flush into must not even be created.
                machine.Run("StartupOptions.exe", "FlushDIR:" + machine.GlobalSettings, "UserLang:en", "PIDKEY:K", "UIACTIVATIONKEY:");

                Assert.Contains("Command line argument error", machine.StdErr);
                Assert.False(Directory.Exists(machine.GlobalSettings));
            }
        }
    }
}
