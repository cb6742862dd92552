/*
 * These tests run the FinalCleanup program in a throwaway machine built by Installer and check
 * which product data survive. The result depends on the uninstall options file and on whether an
 * upgrading product code is passed. Per-user folders are found both under the current user's local
 * app data and through the global LastStartInfo.xml, which MakeTwoUsers writes so that a second
 * user's folders are also cleaned. Each test first lays out the data, optionally runs
 * StartupOptions and writes the options, then runs FinalCleanup and inspects the files left.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Xunit;
using Zaltenor.PDFPostman.API;

namespace InstallerActions.Tests
{
    public class FinalCleanupTests
    {
        /// <summary>
        /// A fixed file name placed under IsolatedStorage for both users, upper-case for one and
        /// lower-case for the other, so the licence test expects the name to match regardless of
        /// case even on a case-sensitive file system.
        /// </summary>
        private const string KeyFileName = "{C88DE0E3-23EA-4C18-A3C4-4738B21BC202}";

        /// <summary>
        /// The current user's data, and another user's that the global last-start cache records.
        /// </summary>
        private static string[] MakeTwoUsers(Installer machine)
        {
            // MakeUserData appends the product folder, so `own` here equals machine.UserAppData
            // and `other` lies under Root rather than under LOCALAPPDATA, where cleanup can only
            // learn of it from the cache below.
            string own = machine.MakeUserData(machine.LocalAppData);
            string other = machine.MakeUserData(Path.Combine(machine.Root, "alice"));
            LastStartInfoItem item = new LastStartInfoItem();
            item.UserName = "alice";
            item.UserAppDataFolder = other;
            item.UserSettingsFolder = Path.Combine(other, "Settings");
            item.MainUserSettingsFile = Path.Combine(other, "Settings", "Settings.xml");
            item.TemporaryDataFolder = Path.Combine(other, "Temp");
            item.UserLogsFolder = Path.Combine(other, "Logs");
            item.UserLastStartInfoFile = Path.Combine(other, "LastStartInfo.xml");
            LastStartInfo info = new LastStartInfo();
            info.m_Items = new List<LastStartInfoItem> { item };
            // The serialized cache has exactly one item, the other user; the uninstall log is
            // expected to report it as "01 users".
            Directory.CreateDirectory(machine.GlobalSettings);
            using (StreamWriter writer = new StreamWriter(Path.Combine(machine.GlobalSettings, "LastStartInfo.xml")))
                new XmlSerializer(typeof(LastStartInfo)).Serialize(writer, info);
            return new string[] { own, other };
        }

        [Fact]
        public void WithoutOptionsRemovesOnlyTemporaryDataLogsAndLastStartOfEveryUser()
        {
            using (Installer machine = new Installer())
            {
                string[] users = MakeTwoUsers(machine);

                // An empty upgrade code means a plain uninstall. No UninstallOptions.txt exists
                // here, so only temporary data, logs and last-start files go, while settings and
                // passwords stay for both users.
                machine.FinalCleanup("");

                foreach (string user in users)
                {
                    Assert.False(Directory.Exists(Path.Combine(user, "Temp")));
                    Assert.False(Directory.Exists(Path.Combine(user, "Logs")));
                    Assert.False(File.Exists(Path.Combine(user, "LastStartInfo.xml")));
                    Assert.True(File.Exists(Path.Combine(user, "Settings", "Settings.xml")));
                    Assert.True(File.Exists(Path.Combine(user, "Settings", "Passwords.db")));
                }
                // The global last-start cache must survive when no licence is released; the
                // licence theory below shows it removed only on release.
                Assert.True(File.Exists(Path.Combine(machine.GlobalSettings, "LastStartInfo.xml")));
                Assert.Contains("01 users was found", machine.UninstallLog);
                Assert.Contains("Prepare to cleanup alice data", machine.UninstallLog);
            }
        }

        [Fact]
        public void RemovingUserSettingsAndReleasingOnPlainUninstallRemovesEverything()
        {
            using (Installer machine = new Installer())
            {
                string[] users = MakeTwoUsers(machine);
                // StartupOptions runs first so the global FirstStartData exists; with both options
                // set to Yes and no upgrade code, the whole global data root goes too, not just
                // its contents.
                machine.StartupOptions("PID", "");
                machine.WriteUninstallOptions("UninstallRemoveUserSettings:Yes\r\nUninstallReleaseLicense:Yes\r\n");

                machine.FinalCleanup("");

                Assert.False(Directory.Exists(users[0]));
                Assert.False(Directory.Exists(users[1]));
                Assert.False(Directory.Exists(machine.GlobalAppData));
            }
        }

        [Fact]
        public void RemovingUserSettingsOnUpgradeKeepsFirstStartDataAndOptions()
        {
            using (Installer machine = new Installer())
            {
                string[] users = MakeTwoUsers(machine);
                machine.StartupOptions("PID", "");
                machine.WriteUninstallOptions("UninstallRemoveUserSettings:Yes");

                // A non-empty upgrade code marks an upgrade. Settings files are removed, but
                // FirstStartData folders and the global startup and uninstall option files must
                // remain for the new version.
                machine.FinalCleanup("{11111111-2222-3333-4444-555555555555}");

                foreach (string user in users)
                {
                    Assert.False(File.Exists(Path.Combine(user, "Settings", "Settings.xml")));
                    Assert.False(File.Exists(Path.Combine(user, "Settings", "Passwords.db")));
                    Assert.True(Directory.Exists(Path.Combine(user, "Settings", "FirstStartData")));
                }
                Assert.True(File.Exists(Path.Combine(machine.GlobalSettings, "FirstStartData", "StartupOptions.txt")));
                Assert.True(File.Exists(Path.Combine(machine.GlobalSettings, "UninstallOptions.txt")));
            }
        }

        [Theory]
        [InlineData("UninstallReleaseLicense:Yes", true)]
        [InlineData("UninstallReleaseLicense:No", false)]
        [InlineData("UninstallReleaseLicense:yes", false)]
        public void TheSavedLicenceKeyIsRemovedOnlyWhenTheLicenceIsReleased(string options, bool released)
        {
            using (Installer machine = new Installer())
            {
                MakeTwoUsers(machine);
                machine.StartupOptions("PID-KEY", "");
                machine.WriteUninstallOptions(options);
                Installer.Touch(Path.Combine(machine.GlobalAppData, "Activations.dat"));
                string userKey = Path.Combine(machine.LocalAppData, "IsolatedStorage", "a", "b", KeyFileName);
                string otherUserKey = Path.Combine(machine.Root, "alice", "IsolatedStorage", "c", KeyFileName.ToLowerInvariant());
                Installer.Touch(userKey);
                Installer.Touch(otherUserKey);

                machine.FinalCleanup("");

                string folder = Path.Combine(machine.GlobalSettings, "FirstStartData");
                // StartupOptions.txt is kept in every case; only the key file, activations, the
                // global cache and both users' key files follow the release flag.
                Assert.Equal(!released, File.Exists(Path.Combine(folder, "PIDKey.txt")));
                Assert.True(File.Exists(Path.Combine(folder, "StartupOptions.txt")));
                Assert.Equal(!released, File.Exists(Path.Combine(machine.GlobalAppData, "Activations.dat")));
                Assert.Equal(!released, File.Exists(Path.Combine(machine.GlobalSettings, "LastStartInfo.xml")));
                Assert.Equal(!released, File.Exists(userKey));
                Assert.Equal(!released, File.Exists(otherUserKey));
            }
        }

        [Theory]
        [InlineData("Command line argument error", new string[] { "APPDIR:/opt/pdfpostman", "MsiManufacturer:Z", "MsiProductName:P" })]
        [InlineData("APPDIR is empty!", new string[] { "APPDIR:", "MsiManufacturer:Z", "MsiProductName:P", "UPGRADINGPRODUCTCODE:" })]
        public void ArgumentErrorsAreReportedBeforeAnythingIsRemoved(string error, string[] args)
        {
            using (Installer machine = new Installer())
            {
                string user = machine.MakeUserData(machine.LocalAppData);

                machine.Run("FinalCleanup.exe", args);

                Assert.Contains(error, machine.StdErr);
                // The surviving Temp folder shows that argument checking happens before any
                // removal.
                Assert.True(Directory.Exists(Path.Combine(user, "Temp")));
            }
        }
    }
}
