using System;
using System.IO;

namespace Zaltenor.PDFPostman.API
{
    /// <summary>
    /// The product's folders and files. Machine-wide data lies under %ProgramData%, each user's
    /// under %LOCALAPPDATA% (whose IsolatedStorage folder holds the licence key files), the
    /// installer logs in the temp folder, so that cleanup can remove the data folders while its log
    /// is open. Where those variables are not set (outside Windows), the matching system folders
    /// are used.
    /// </summary>
    public static class SpecFolders
    {
        private const string CompanyName = "Zaltenor, LLC";
        private const string ProductName = "PDFPostman";

        private static string _Root(string variable, Environment.SpecialFolder folder)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(folder) : path;
        }

        public static string GlobalAppDataFolder
        {
            get { return Path.Combine(_Root("ProgramData", Environment.SpecialFolder.CommonApplicationData), CompanyName, ProductName); }
        }
        public static string ActivationsDataFile { get { return Path.Combine(GlobalAppDataFolder, "Activations.dat"); } }
        public static string GlobalSettingsFolder { get { return Path.Combine(GlobalAppDataFolder, "Settings"); } }
        public static string GlobalUninstallOptionsFile { get { return Path.Combine(GlobalSettingsFolder, "UninstallOptions.txt"); } }
        public static string GlobalLastStartInfoFile { get { return Path.Combine(GlobalSettingsFolder, "LastStartInfo.xml"); } }

        public static string UserAppDataFolder
        {
            get { return Path.Combine(_Root("LOCALAPPDATA", Environment.SpecialFolder.LocalApplicationData), ProductName); }
        }
        public static string UserSettingsFolder { get { return Path.Combine(UserAppDataFolder, "Settings"); } }
        public static string MainUserSettingsFile { get { return Path.Combine(UserSettingsFolder, "Settings.xml"); } }
        public static string UserLogsFolder { get { return Path.Combine(UserAppDataFolder, "Logs"); } }
        public static string TemporaryDataFolder { get { return Path.Combine(UserAppDataFolder, "Temp"); } }
        public static string UserLastStartInfoFile { get { return Path.Combine(UserAppDataFolder, "LastStartInfo.xml"); } }

        public static string OnInstallLogFilePath { get { return Path.Combine(Path.GetTempPath(), ProductName + "_Install.log"); } }
        public static string OnUninstallLogFilePath { get { return Path.Combine(Path.GetTempPath(), ProductName + "_Uninstall.log"); } }

        /// <summary>
        /// The folders are direct children of baseDir, so that baseDir is empty once both are
        /// removed.
        /// </summary>
        public static string CombineFirstStartDataInitialDir(string baseDir)
        {
            return Path.Combine(baseDir, "FirstStartData");
        }

        public static string CombineFirstStartDataPermanentDir(string baseDir)
        {
            return Path.Combine(baseDir, "FirstStartDataPermanent");
        }
    }
}
