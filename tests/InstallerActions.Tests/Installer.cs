/*
 * Builds a throwaway folder tree under the system temp path and runs the installer's programs
 * through mono with ProgramData, LOCALAPPDATA, TMPDIR and HOME pointed into it, so nothing outside
 * Root is touched. Tests construct it, lay out data with MakeUserData, Touch or
 * WriteUninstallOptions, call Run or one of its wrappers, then read StdErr, the logs or the files.
 * Dispose removes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InstallerActions.Tests
{
    /// <summary>
    /// A machine of folders made for one test: runs the installer's programs under Mono the way
    /// the installer starts them, with the product's data roots and the temp folder inside it and
    /// no desktop, so that errors go to the standard error stream.
    /// </summary>
    public sealed class Installer : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps tests that run in parallel from sharing folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));

        public Installer()
        {
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            Directory.CreateDirectory(Path.Combine(Root, "home"));
        }

        public string GlobalAppData { get { return Path.Combine(Root, "ProgramData", "Zaltenor, LLC", "PDFPostman"); } }
        public string GlobalSettings { get { return Path.Combine(GlobalAppData, "Settings"); } }
        public string LocalAppData { get { return Path.Combine(Root, "LocalAppData"); } }
        public string UserAppData { get { return Path.Combine(LocalAppData, "PDFPostman"); } }
        /// <summary>
        /// The programs write their logs to the temp folder, and TMPDIR in Run points that at
        /// Root/tmp; reading a log that was never written throws FileNotFoundException.
        /// </summary>
        public string InstallLog { get { return File.ReadAllText(Path.Combine(Root, "tmp", "PDFPostman_Install.log")); } }
        public string UninstallLog { get { return File.ReadAllText(Path.Combine(Root, "tmp", "PDFPostman_Uninstall.log")); } }

        public string StdErr { get; private set; }

        public void Run(string program, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono");
            info.Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\"";
            foreach (string arg in args)
                info.Arguments += " \"" + arg + "\"";
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.Environment["ProgramData"] = Path.Combine(Root, "ProgramData");
            info.Environment["LOCALAPPDATA"] = LocalAppData;
            info.Environment["TMPDIR"] = Path.Combine(Root, "tmp");
            info.Environment["HOME"] = Path.Combine(Root, "home");
            // Without DISPLAY no desktop is available, so the programs report errors on standard
            // error, which Run captures, instead of in a window.
            info.Environment.Remove("DISPLAY");
            using (Process process = Process.Start(info))
            {
                // Standard error is read to the end before waiting, so a child that fills the pipe
                // cannot block while the test waits for it to exit.
                StdErr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit fails the calling test with the captured error text; tests that
                // expect an error message therefore also expect exit code 0.
                if (process.ExitCode != 0)
                    throw new Exception(program + " exited with " + process.ExitCode + ": " + StdErr);
            }
        }

        public void StartupOptions(string pidKey, string uiActivationKey)
        {
            // Passes the full set of thirteen arguments; StartupOptionsTests shows that four are
            // too few.
            Run("StartupOptions.exe", "FlushDIR:" + GlobalSettings, "UserLang:en", "PIDKEY:" + pidKey, "UIACTIVATIONKEY:" + uiActivationKey,
                "SupportPhone:+1 555 0100", "SupportWebLink:https://support.example/help", "SupportEmail:help@example.com",
                "ManufacturerWebLink:https://maker.example", "ProductWebLink:https://product.example", "ByeNowWebLink:https://buy.example",
                "EnableCheckForUpdatesUI:Yes", "EnableManualBugreportingUI:No", "EnableReleaseLicenseUI:Yes");
        }

        public void FinalCleanup(string upgradingProductCode)
        {
            Run("FinalCleanup.exe", "APPDIR:/opt/PDFPostman", "MsiManufacturer:Zaltenor, LLC", "MsiProductName:PDFPostman",
                "UPGRADINGPRODUCTCODE:" + upgradingProductCode);
        }

        public void WriteUninstallOptions(string text)
        {
            Directory.CreateDirectory(GlobalSettings);
            File.WriteAllText(Path.Combine(GlobalSettings, "UninstallOptions.txt"), text);
        }

        /// <summary>
        /// Lays out a user's product folders with a file in each, as the add-in leaves them.
        /// </summary>
        public string MakeUserData(string appDataRoot)
        {
            string appData = Path.Combine(appDataRoot, "PDFPostman");
            // Each user gets one file in every folder the cleanup tests inspect, including both
            // FirstStartData folders that an upgrade must keep.
            foreach (string file in new string[] { "Temp/page.tmp", "Logs/run.log", "LastStartInfo.xml", "Settings/Settings.xml",
                "Settings/Passwords.db", "Settings/FirstStartData/StartupOptions.txt", "Settings/FirstStartDataPermanent/StartupOptions.txt" })
                Touch(Path.Combine(appData, file));
            return appData;
        }

        public static void Touch(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "data");
        }

        public void Dispose()
        {
            // Only IOException is ignored, so a file still held open leaves the tree behind
            // without failing the test, while other errors still surface.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
