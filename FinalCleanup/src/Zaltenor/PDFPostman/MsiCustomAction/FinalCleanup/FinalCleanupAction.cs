/*
 * Performs the final uninstall cleanup: it reads the uninstall options, removes per-user and
 * machine-wide data, collects license key files, and deletes two registry tracing keys. DoAction
 * must call _ReadUninstallSettings first, because the two flags it sets control what the
 * file-system step removes. Per-user cleanup runs once for the current user and then once for each
 * user recorded in the global last-start cache. License key files found during that pass are
 * gathered into a case-insensitive set and deleted at the end. Each removal logs its outcome and
 * catches its own exceptions, so one failure does not stop the remaining steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using Zaltenor.PDFPostman.API;

namespace Zaltenor.PDFPostman.MsiCustomAction.FinalCleanup
{
    /// <summary>
    /// Logging goes through the inherited LogLine and the m_Log fields set up in InitLogFile.
    /// </summary>
    class FinalCleanupAction : CustomAction
    {
        private string _MsiManufacturer;
        private string _MsiProductName;
        /// <summary>
        /// When this is non-empty (an upgrade), the first-start data folders and the uninstall
        /// options file are kept. When it is empty, they are deleted.
        /// </summary>
        private string _UPGRADINGPRODUCTCODE;
        private bool _NeedCleanupUserSettings;
        private bool _NeedReleaseLicense;
        /// <summary>
        /// Used as a set: the keys are file paths compared without regard to case, and the values
        /// are always null.
        /// </summary>
        private SortedList<string, object> _KeyFilesToRemove;

        public FinalCleanupAction(string appDir, string msiManufacturer, string msiProductName, string UPGRADINGPRODUCTCODE)
            : base(appDir)
        {
            _MsiManufacturer = msiManufacturer;
            _MsiProductName = msiProductName;
            _UPGRADINGPRODUCTCODE = UPGRADINGPRODUCTCODE;
        }

        /// <summary>
        /// Opens the file in append mode so earlier log entries are kept. FileShare.Read lets other
        /// processes read the log while it is being written.
        /// </summary>
        protected override void InitLogFile()
        {
            m_LogFileName = SpecFolders.OnUninstallLogFilePath;
            m_LogFile = File.Open(m_LogFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
            m_LogStream = new StreamWriter(m_LogFile, Encoding.UTF8);
            LogLine("+--------------------------------------+");
            LogLine("|          Final Cleanup Action        |");
            LogLine("+--------------------------------------+");
        }
        protected override void DoAfterDispose()
        {

        }
        public override void DoAction()
        {
            LogLine("PDFPostman cleanup msi-action begin");

            // The order matters: the options must be read before the file system is cleaned up, or
            // both flags would still be false.
            _ReadUninstallSettings();
            _CleanupFileSystem();
            _CleanupRegistry();

            LogLine("PDFPostman cleanup msi-action end");
        }
        private void _CleanupFileSystem()
        {
            try
            {
                LogLine("PDFPostman filesystem cleanup begin");

                // This set must exist before _CleanupUserData runs, because license collection
                // inside that call adds paths to it.
                _KeyFilesToRemove = new SortedList<string, object>(StringComparer.CurrentCultureIgnoreCase);
                // Describes the user running the uninstaller, using the paths SpecFolders resolves
                // for the current process.
                LastStartInfoItem item = new LastStartInfoItem();
                item.TemporaryDataFolder = SpecFolders.TemporaryDataFolder;
                item.UserAppDataFolder = SpecFolders.UserAppDataFolder;
                item.UserSettingsFolder = SpecFolders.UserSettingsFolder;
                item.MainUserSettingsFile = SpecFolders.MainUserSettingsFile;
                item.UserLogsFolder = SpecFolders.UserLogsFolder;
                item.UserLastStartInfoFile = SpecFolders.UserLastStartInfoFile;
                _CleanupUserData(Environment.UserName, item);

                // Items is keyed by user name. If the current user is also recorded there, that
                // user is cleaned twice, and on the second pass the removals log that the items no
                // longer exist.
                using (GlobalLastStartInfoCache cache = new GlobalLastStartInfoCache(SpecFolders.GlobalLastStartInfoFile))
                {
                    // The "00" format pads the count to two digits, so 3 is logged as "03".
                    LogLine(string.Format("{0} users was found in SpecFolders.GlobalLastStartInfoFile", cache.LastStartInfo.Items.Count.ToString("00")));
                    foreach (var kvp in cache.LastStartInfo.Items)
                    {
                        _CleanupUserData(kvp.Key, kvp.Value);
                    }
                }

                // Removed recursively regardless of the options flags.
                _RemoveDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Add-in Express"));

                if (_NeedReleaseLicense)
                {
                    // Removes the PIDKey option files from both the initial and the permanent
                    // first-start folders under the global settings folder.
                    _RemoveFile(StartupOptions.CombineTargetOptionFilePath(SpecFolders.CombineFirstStartDataInitialDir(SpecFolders.GlobalSettingsFolder), "PIDKey"));
                    _RemoveFile(StartupOptions.CombineTargetOptionFilePath(SpecFolders.CombineFirstStartDataPermanentDir(SpecFolders.GlobalSettingsFolder), "PIDKey"));
                    _RemoveFile(SpecFolders.ActivationsDataFile);
                    // This file is only deleted here, after the loop above has read it.
                    _RemoveFile(SpecFolders.GlobalLastStartInfoFile);
                    _CollectMachineAndUserLicenseKeysFiles();
                }
                if (_NeedCleanupUserSettings)
                {
                    // These items are kept during an upgrade, so only a plain uninstall removes
                    // them.
                    if (string.IsNullOrEmpty(_UPGRADINGPRODUCTCODE))
                    {
                        _RemoveDirectory(SpecFolders.CombineFirstStartDataInitialDir(SpecFolders.GlobalSettingsFolder));
                        _RemoveDirectory(SpecFolders.CombineFirstStartDataPermanentDir(SpecFolders.GlobalSettingsFolder));
                        _RemoveFile(SpecFolders.GlobalUninstallOptionsFile);
                    }
                    // Non-recursive deletes succeed only on empty folders. A folder that still has
                    // content raises an IOException, which _RemoveDirectory catches and logs.
                    _RemoveDirectory(SpecFolders.GlobalSettingsFolder, false);
                    _RemoveDirectory(SpecFolders.GlobalAppDataFolder, false);
                }
                // Collected key files are deleted last, after every user and machine location has
                // been searched.
                if (_KeyFilesToRemove.Keys.Count > 0)
                {
                    foreach (string path in _KeyFilesToRemove.Keys)
                    {
                        _RemoveFile(path);
                    }
                }
                LogLine("PDFPostman filesystem cleanup end");
            }
            catch (Exception ex)
            {
                LogLine("Fail to PDFPostman filesystem cleanup because " + ex.ToString());
            }
        }
        /// <summary>
        /// The machine-wide folder and the per-user folders are searched in separate try blocks, so
        /// a failure in the first does not skip the second.
        /// </summary>
        private void _CollectMachineAndUserLicenseKeysFiles()
        {
            try
            {
                _CollectLicenseKeysFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
            catch (Exception ex)
            {
                LogLine("Fail to collect machine license key files " + ex.ToString());
            }

            try
            {
                // Each SID is mapped to an application data folder, and every folder returned is
                // searched for key files.
                string[] pcUserSids = Zaltenor.Utils.PcUsersInfo.CollectPcUsersSids();
                if (pcUserSids.Length > 0)
                {
                    foreach (string sid in pcUserSids)
                    {
                        LogLine(string.Format("UserSID {0} was found in this PC", sid));
                    }
                    string[] pcUserDirs = Zaltenor.Utils.PcUsersInfo.CollectPcUsersAppDirs(pcUserSids);
                    if (pcUserDirs.Length > 0)
                    {
                        foreach (string appDataDir in pcUserDirs)
                        {
                            _CollectLicenseKeysFiles(appDataDir);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogLine("Fail to collect user license key files " + ex.ToString());
            }
        }
        /// <summary>
        /// Temporary data, logs and the last-start file are always removed. Settings, passwords and
        /// license key files are removed only when their options flags are set. The settings and
        /// app data folders are removed last and only if empty.
        /// </summary>
        private void _CleanupUserData(string userName, LastStartInfoItem item)
        {
            string firstStartDataInitialDir = SpecFolders.CombineFirstStartDataInitialDir(item.UserSettingsFolder);
            string firstStartDataPermanentDir = SpecFolders.CombineFirstStartDataPermanentDir(item.UserSettingsFolder);
            // The local password database lives directly in the user settings folder.
            string localPasswordsDbFile = Path.Combine(item.UserSettingsFolder, "Passwords.db");
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format("Prepare to cleanup {0} data:", userName));
            builder.AppendLine(string.Format("UserLastStartInfoFile is {0}", item.UserLastStartInfoFile));
            builder.AppendLine(string.Format("MainUserSettingsFile is {0}", item.MainUserSettingsFile));
            builder.AppendLine(string.Format("LocalPasswordsDbFile is {0}", localPasswordsDbFile));
            builder.AppendLine(string.Format("TemporaryDataFolder is {0}", item.TemporaryDataFolder));
            builder.AppendLine(string.Format("UserAppDataFolder is {0}", item.UserAppDataFolder));
            builder.AppendLine(string.Format("UserSettingsFolder is {0}", item.UserSettingsFolder));
            builder.AppendLine(string.Format("UserLogsFolder is {0}", item.UserLogsFolder));
            builder.AppendLine(string.Format("FirstStartDataInitialDir is {0}", firstStartDataInitialDir));
            builder.AppendLine(string.Format("FirstStartDataPermanentDir is {0}", firstStartDataPermanentDir));
            // The whole block is written as one log entry.
            LogLine(builder.ToString());

            _RemoveDirectory(item.TemporaryDataFolder);
            _RemoveDirectory(item.UserLogsFolder);
            _RemoveFile(item.UserLastStartInfoFile);


            if (_NeedCleanupUserSettings)
            {
                LogLine(string.Format("Deleting {0} user settings file and passwords ...", userName));

                if (string.IsNullOrEmpty(_UPGRADINGPRODUCTCODE))
                {
                    _RemoveDirectory(firstStartDataInitialDir);
                    _RemoveDirectory(firstStartDataPermanentDir);
                }
                _RemoveFile(item.MainUserSettingsFile);
                _RemoveFile(localPasswordsDbFile);
            }
            else
            {
                LogLine(string.Format("Deleting {0} user settings file and passwords db is not needed", userName));
            }
            if (_NeedReleaseLicense)
            {
                try
                {
                    // The search starts at the parent of the user app data folder, so for A\B\C it
                    // looks in A\B\IsolatedStorage. A root path has no parent and causes a
                    // NullReferenceException, which is caught below.
                    _CollectLicenseKeysFiles(Directory.GetParent(item.UserAppDataFolder).FullName);
                }
                catch (Exception ex)
                {
                    LogLine("Fail to delete user license key files " + ex.ToString());
                }
            }

            // Runs after the file deletions above so that emptied folders can be removed. Folders
            // that still have content stay in place.
            _RemoveDirectory(item.UserSettingsFolder, false);
            _RemoveDirectory(item.UserAppDataFolder, false);
        }
        /// <summary>
        /// DeleteSubKeyTree throws if the subkey does not exist. That case is logged like any other
        /// failure.
        /// </summary>
        private void _RemoveRegistrySubkeys(RegistryKey key, string subkey)
        {
            try
            {
                LogLine(string.Format("Remove registry key \"{0}\\{1}\"", key.Name, subkey));
                key.DeleteSubKeyTree(subkey);
            }
            catch (Exception ex)
            {
                LogLine(string.Format("Fail to remove registry key \"{0}\\{1}\": {2}", key.Name, subkey, ex.ToString()));
            }
        }
        private void _CleanupRegistry()
        {
            try
            {
                LogLine("PDFPostman registry cleanup begin");
                // Deleting under HKEY_LOCAL_MACHINE needs administrative rights. Without them each
                // call fails and logs its error, and the next call still runs.
                _RemoveRegistrySubkeys(Registry.LocalMachine, @"SOFTWARE\Microsoft\Tracing\PDFPostman_RASAPI32");
                _RemoveRegistrySubkeys(Registry.LocalMachine, @"SOFTWARE\Microsoft\Tracing\PDFPostman_RASMANCS");
                LogLine("PDFPostman registry cleanup end");
            }
            catch (Exception ex)
            {
                LogLine("Fail to PDFPostman registry cleanup because " + ex.ToString());
            }
        }
        private void _ReadUninstallSettings()
        {
            // Both flags are reset first, so a missing options file means neither settings removal
            // nor license release happens.
            _NeedCleanupUserSettings = false;
            _NeedReleaseLicense = false;

            System.Text.RegularExpressions.Match m;
            string path = SpecFolders.GlobalUninstallOptionsFile;
            if (!File.Exists(path))
            {
                return;
            }
            string optionsText = File.ReadAllText(path);

            // The pattern has no regex metacharacters, so this is a case-sensitive substring test.
            // For example, "UninstallRemoveUserSettings:No" leaves the flag false.
            m = System.Text.RegularExpressions.Regex.Match(optionsText, "UninstallRemoveUserSettings:Yes");
            _NeedCleanupUserSettings = m.Success;

            m = System.Text.RegularExpressions.Regex.Match(optionsText, "UninstallReleaseLicense:Yes");
            _NeedReleaseLicense = m.Success;
        }
        private void _CollectLicenseKeysFiles(string appDataDir)
        {
            string rootDir = Path.Combine(appDataDir, "IsolatedStorage");
            string[] files = _GetKeysFiles(rootDir, QLM.Const.ProductGUIDPersistenceKey);
            foreach (string r in files)
            {
                LogLine("License key was found into " + r);
                // The same file can be found from both the per-user and the machine searches. This
                // check keeps Add from throwing on a duplicate key.
                if (!_KeyFilesToRemove.ContainsKey(r))
                {
                    _KeyFilesToRemove.Add(r, null);
                }
            }
        }
        private string[] _GetKeysFiles(string rootDir, string GUID)
        {
            // A null, empty or missing root gives an empty array rather than an exception.
            if (string.IsNullOrEmpty(rootDir) || !Directory.Exists(rootDir))
            {
                return new string[0];
            }
            List<string> retVal = new List<string>();
            _FindFiles(rootDir, GUID, ref retVal);
            if (retVal.Count > 0)
            {
                return retVal.ToArray();
            }
            return new string[0];
        }
        /// <summary>
        /// Searches depth-first. An access error on any subfolder propagates out and ends the
        /// search for the whole root, and the caller's try block logs it.
        /// </summary>
        private void _FindFiles(string rootDir, string targetFileName, ref List<string> retVal)
        {
            string[] files = Directory.GetFiles(rootDir);
            foreach (string file in files)
            {
                if (string.Equals(Path.GetFileName(file), targetFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal.Add(file);
                }
            }
            string[] dirs = Directory.GetDirectories(rootDir);
            foreach (string dir in dirs)
            {
                _FindFiles(dir, targetFileName, ref retVal);
            }
        }
        /// <summary>
        /// With recursive false, Directory.Delete removes only an empty folder. With true, it
        /// removes the folder and everything in it.
        /// </summary>
        private void _RemoveDirectory(string dirPath, bool recursive)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    LogLine("Remove " + dirPath);
                    if (recursive)
                    {
                        Directory.Delete(dirPath, recursive);
                    }
                    else
                    {
                        Directory.Delete(dirPath);
                    }
                }
                else
                {
                    LogLine("Remove " + dirPath + " failed because the directory does not exist");
                }
            }
            catch (Exception ex)
            {
                LogLine("Remove " + dirPath + " failed because " + ex.Message);
            }
        }
        /// <summary>
        /// The single-argument overload always deletes recursively.
        /// </summary>
        private void _RemoveDirectory(string dirPath)
        {
            _RemoveDirectory(dirPath, true);
        }
        private void _RemoveFile(string filePath)
        {
            try
            {
                // A missing file is logged as a failure but is otherwise ignored.
                if (File.Exists(filePath))
                {
                    LogLine("Remove " + filePath);
                    File.Delete(filePath);
                }
                else
                {
                    LogLine("Remove " + filePath + " failed because the file does not exist");
                }
            }
            catch (Exception ex)
            {
                LogLine("Remove " + filePath + " failed because " + ex.Message);
            }
        }
    }
}
