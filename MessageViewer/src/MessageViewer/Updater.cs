/*
 * Starts the external update launcher from the application folder and passes it one command-line
 * switch: /silent for the start-up check, /checknow for a check on demand, or /configure followed
 * by the main window handle. Before each start, the launcher's auto-update policy is read from the
 * current user's registry. If none is stored there, it is copied from the install-time
 * UPDATE_POLICY value. Registry failures are ignored so that the launcher still starts. A failed
 * launch shows an error unless NoErrors is set, as Context.Init does around its start-up Run.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using MessageViewer.Helpers;
using MessageViewer.GUI;
using MessageViewer.Properties;

namespace MessageViewer
{
    public static class Updater
    {
        #region Properties

        public static string UpdateLauncher
        {
            get
            {
                // The resource holds only the launcher's file name, and Path.Combine adds the
                // separator between it and the application folder.
                return Path.Combine(Folder.GetApplicationFolder(), Resources.UpdaterFile);
            }
        }

        #endregion

        #region Public methods

        public static void CheckNow()
        {
            _RunUpdater("/checknow");
        }

        public static void Run()
        {
            _RunUpdater("/silent");
        }

        public static void Configure()
        {
            
            // Passes the main window handle to the updater, so Context.MainForm must already
            // exist.
            _RunUpdater("/configure " + Context.MainForm.Handle.ToString() );
            
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the install-time policy into the updater's settings only when the updater has
        /// none stored. The launcher is started either way.
        /// </summary>
        private static void _RunUpdater(string command)
        {
            try
            {
                // -1 means the launcher has no policy stored yet, or the stored value is not a
                // DWORD.
                int option = _CheckCaphyonUpdaterOption();
                if (option == -1)
                {
                    option = _CheckInstallUpdaterOption();
                    if (option != -1)
                    {
                        // The policy is written only when no launcher policy is stored and an
                        // install-time value exists, so a policy already stored is left alone.
                        _SaveCaphyonUpdaterOption(option);
                    }
                }
            }
            catch
            {
            }

            try
            {
                // The command string becomes the new process's argument string. Process.Start
                // returns without waiting for the launcher to finish.
                Process.Start(UpdateLauncher, command);
            }
            catch(Exception ex)
            {
                if (!NoErrors)
                    Watcher.ShowError(ex.ToString());
            }
        }

        private static int _CheckInstallUpdaterOption()
        {
            int option = -1;
            try
            {
                RegistryKey regKey = null;
                // For a company A and a product B this gives Software\A\B, because Path.Combine
                // inserts the backslash.
                string regPath = @"Software\" + Path.Combine(Application.CompanyName, Application.ProductName);

                // Pass 0 reads the current-user hive and pass 1 reads the local-machine hive.
                for (int i = 0; i < 2; ++i)
                {
                    if (i == 0)
                        regKey = Registry.CurrentUser.OpenSubKey(regPath);
                    else
                        regKey = Registry.LocalMachine.OpenSubKey(regPath);

                    if (regKey != null)
                    {
                        // The comparison ignores case: never gives 0, auto gives 2, and any other
                        // non-empty value gives 1. The current user is checked before the local
                        // machine, and the first non-empty value wins.
                        string updatePolicy = (regKey.GetValue("UPDATE_POLICY") ?? string.Empty).ToString().ToLower();
                        regKey.Close();
                        // An empty or absent value falls through to the next hive. If both are
                        // empty, the result stays -1.
                        if (!string.IsNullOrEmpty(updatePolicy))
                        {
                            if (updatePolicy == "never")
                                option = 0;
                            else if (updatePolicy == "auto")
                                option = 2;
                            else
                                option = 1;

                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            return option;
        }

        /// <summary>
        /// Returns the current-user value if it is non-empty, otherwise the local-machine value. It
        /// returns null when neither key exists, and an empty string when a key exists but the
        /// value is empty.
        /// </summary>
        private static string _ExtractValueFromRegistry(string param)
        {
            string result = null;

            RegistryKey regKey = null;
            string regPath = @"Software\" + Path.Combine(Application.CompanyName, Application.ProductName);

            regKey = Registry.CurrentUser.OpenSubKey(regPath);
            if (regKey != null)
            {
                result = (regKey.GetValue(param) ?? string.Empty).ToString();
                // An empty current-user value counts as absent. Closing the key and clearing
                // regKey makes the next step fall back to the local-machine key.
                if (string.IsNullOrEmpty(result))
                {
                    regKey.Close();
                    regKey = null;
                }
            }

            if (regKey == null)
                regKey = Registry.LocalMachine.OpenSubKey(regPath);

            if (regKey != null)
            {
                result = (regKey.GetValue(param) ?? string.Empty).ToString();
                regKey.Close();
            }

            return result;
        }

        private static string _CaphyonUpdaterKeyString()
        {
            string result = null;

            string upgradeCode = _ExtractValueFromRegistry("UpgradeCode");
            // With no upgrade code there is no key path, and then both callers skip their registry
            // work.
            if (!string.IsNullOrEmpty(upgradeCode))
            {
                // The path is the updater's Settings subkey, placed under the product's upgrade
                // code.
                string keyString = Path.Combine(@"Software\Caphyon\Advanced Updater", upgradeCode);
                keyString = Path.Combine(keyString, "Settings");
                result = keyString;
            }

            return result;
        }

        private static int _CheckCaphyonUpdaterOption()
        {
            int option = -1;
            try
            {
                string keyString = _CaphyonUpdaterKeyString();
                if (!string.IsNullOrEmpty(keyString))
                {
                    RegistryKey regKey = null;

                    regKey = Registry.CurrentUser.OpenSubKey(keyString);
                    if (regKey != null)
                    {
                        object obj = regKey.GetValue("AutoUpdatePolicy");
                        regKey.Close();
                        if (obj != null)
                        {
                            // Only a DWORD value is accepted; any other kind counts as unset (-1).
                            if (obj is int)
                            {
                                option = (int)obj;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return option;
        }

        private static void _SaveCaphyonUpdaterOption(int opt)
        {
            try
            {
                string keyString = _CaphyonUpdaterKeyString();
                if (!string.IsNullOrEmpty(keyString))
                {
                    RegistryKey regKey = null;

                    // The key is opened writable. If it does not exist, CreateSubKey creates it
                    // together with any missing parent keys.
                    regKey = Registry.CurrentUser.OpenSubKey(keyString, true);
                    if (regKey == null)
                        regKey = Registry.CurrentUser.CreateSubKey(keyString, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (regKey != null)
                    {
                        // The value is stored as a DWORD, so the int check in the policy reader
                        // accepts it on the next run.
                        regKey.SetValue("AutoUpdatePolicy", opt, RegistryValueKind.DWord);
                        regKey.Close();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// This is false by default, so a failed launch is reported unless a caller sets NoErrors.
        /// </summary>
        private static bool _no_errors = false;

        #endregion
        
        #region Properties
        
        public static bool NoErrors
        {
            get { return _no_errors; }
            set { _no_errors = value; }
        }

        #endregion

    }
}
