/*
 * Collects machine, user and operating-system facts from Environment, Windows account translation
 * and the registry, mostly through public getters that forward to private do* workers. Every
 * worker except doGetProductVersion logs any exception as a warning and returns what it has, often
 * null or empty, instead of throwing. GetStdMachineID combines the OS version, the
 * machine-plus-user name and the Windows product ID into text, then turns a hash of it into a
 * short dashed hex ID.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using MessageViewer.Helpers;

namespace QLM
{
    [ComVisible(false)]
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    internal static class SystemInfoHelper
    {
        #region Static Data Members
        private static string m_AddinFolder = null;
        #endregion

        #region Properties
        /// <summary>
        /// Directory of this assembly's file, found by turning its CodeBase URI into a local path.
        /// It is computed while the cached field is null or empty. A directory that does not exist
        /// raises InvalidOperationException.
        /// </summary>
        public static string AddinFolder
        {
            get 
            {
                if (string.IsNullOrEmpty(m_AddinFolder))
                {
                    Assembly client = typeof(SystemInfoHelper).Assembly;
                    Uri uri = new Uri(client.CodeBase);
                    m_AddinFolder = Path.GetDirectoryName(uri.LocalPath);
                    if (!Directory.Exists(m_AddinFolder)) throw new InvalidOperationException(string.Format("Directory \"{0}\" does not exist", m_AddinFolder));
                }
                return m_AddinFolder; 
            }
        }

        #endregion

        #region Public Methods
        internal static Version GetProductVersion(string moduleName)
        {
            return doGetProductVersion(moduleName);
        }

        /// <summary>
        /// Loads the named assembly from AddinFolder into the process with Assembly.LoadFrom and
        /// returns its version. A missing or invalid file throws to the caller.
        /// </summary>
        private static Version doGetProductVersion(string moduleName)
        {
            string moduleFile = Path.Combine(AddinFolder, moduleName);
            Assembly lib = Assembly.LoadFrom(moduleFile);
            AssemblyName assemblyName = lib.GetName();
            return assemblyName.Version;
        }

        internal static string GetStdMachineName()
        {
            return doGetStdMachineName();
        }

        private static string doGetStdMachineName()
        {
            using (Log log = new Log("SystemInfoHelper.doGetStdMachineName()"))
            {
                string ret = string.Empty;

                try
                {
                    string machineName = GetMachineName();
                    ret = machineName;

                    string userName = GetUserName();

                    ret = string.Format("{0} {1}", machineName, userName);
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        /// <summary>
        /// The order, labels and " \r\n" separators of the components all feed the hash, so
        /// changing any of them changes the ID for the same machine. A component that comes back
        /// null or empty is left out.
        /// </summary>
        internal static string GetStdMachineID()
        {
            using (Log log = new Log("SystemInfoHelper.GetStdMachineID()"))
            {
                string ret = string.Empty;

                try
                {
                    StringBuilder components = new StringBuilder();

                    string osver = GetOSVersion();
                    if (! string.IsNullOrEmpty(osver))
                    {
                        components.Append("OSVersion is " + osver);
                        components.Append(" \r\n");
                    }

                    string stdMachineName = GetStdMachineName();
                    if (!string.IsNullOrEmpty(stdMachineName))
                    {
                        components.Append("MachineName is " + stdMachineName);
                        components.Append(" \r\n");
                    }

                    string winProductID = GetWindowsProductID();
                    if (! string.IsNullOrEmpty(winProductID))
                    {
                        components.Append("WindowsProductID is " + winProductID);
                    }

                    ret = components.ToString();
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                // The text is hashed as UTF-16 bytes, even when it is empty. If this step throws,
                // the unhashed component text is returned instead.
                try
                {
                    byte[] input = Encoding.Unicode.GetBytes(ret);

                    byte[] hash = CRC.GetSHA256Hash(input);

                    StringBuilder sb = new StringBuilder();
                    // Only the first 16 bytes are used, as eight two-byte groups joined by dashes.
                    // A dash goes before each even index from 2, and the loop stops after index
                    // 15, giving 32 hex digits and 7 dashes.
                    int i = 0;
                    foreach (byte b in hash)
                    {
                        if (i >= 2 && i % 2 == 0) sb.Append("-");
                        sb.Append(b.ToString("X2"));
                        if (i++ >= 15) break;
                    }
                    ret = sb.ToString();
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetUserName()
        {
            return doGetUserName();
        }

        private static string doGetUserName()
        {
            using (Log log = new Log("SystemInfoHelper.doGetUserName()"))
            {
                string ret = null;

                try
                {
                    ret = Environment.UserName;
                    SecurityIdentifier sid = getSecurityIdentifier(ret);
                    NTAccount account = getNtAccount(sid.Value);
                    ret = account.Value;
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetUserSID()
        {
            return doGetUserSID();
        }

        /// <summary>
        /// Returns the current user's SID in string form, or null when the name cannot be mapped.
        /// </summary>
        private static string doGetUserSID()
        {
            using (Log log = new Log("SystemInfoHelper.doGetUserSID()"))
            {
                string ret = null;

                try
                {
                    SecurityIdentifier sid = getSecurityIdentifier(Environment.UserName);
                    ret = sid.Value;
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetMachineName()
        {
            return doGetMachineName();
        }

        private static string doGetMachineName()
        {
            using (Log log = new Log("SystemInfoHelper.doGetMachineName()"))
            {
                string ret = null;

                try
                {
                    ret = Environment.MachineName;
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetUserDomainName()
        {
            return doGetUserDomainName();
        }

        private static string doGetUserDomainName()
        {
            using (Log log = new Log("SystemInfoHelper.doGetUserDomainName()"))
            {
                string ret = null;

                try
                {
                    ret = Environment.UserDomainName;
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetOSVersion()
        {
            return doGetOSVersion();
        }

        /// <summary>
        /// The first assignment is replaced at once by a compact PLATFORM-major.minor string; for
        /// example, Win32NT with version 6.1 gives WIN32NT-6.1. The first value only survives if
        /// the second line throws.
        /// </summary>
        private static string doGetOSVersion()
        {
            using (Log log = new Log("SystemInfoHelper.doGetOSVersion()"))
            {
                string ret = null;

                try
                {
                    ret = Environment.OSVersion.ToString();
                    ret = string.Format("{0}-{1}.{2}", Environment.OSVersion.Platform.ToString().ToUpper(), Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetProcessorIdentifier()
        {
            return doGetProcessorIdentifier();
        }

        /// <summary>
        /// Reads the PROCESSOR_IDENTIFIER environment variable; the result is null when it is not
        /// set.
        /// </summary>
        private static string doGetProcessorIdentifier()
        {
            using (Log log = new Log("SystemInfoHelper.doGetProcessorIdentifier()"))
            {
                string ret = null;

                try
                {
                    ret = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                return ret;
            }
        }

        internal static string GetWindowsProductID()
        {
            const string hklmSubKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
            string r = doGetWindowsProductID(hklmSubKey);
            return r;
        }

        /// <summary>
        /// Opens the key with ExecuteKey rights, which allow reading values, and returns the
        /// ProductId value as text. It returns an empty string when the key or value is missing or
        /// access fails. The key is closed in finally on every path.
        /// </summary>
        private static string doGetWindowsProductID(string hklmSubKey)
        {
            using (Log log = new Log("SystemInfoHelper.doGetSystemID()"))
            {
                string ret = string.Empty;

                RegistryKey hklm = null;
                try
                {
                    hklm = Registry.LocalMachine.OpenSubKey(hklmSubKey, 
                        RegistryKeyPermissionCheck.Default, 
                        RegistryRights.ExecuteKey);
                    if (hklm != null)
                    {
                        object value = hklm.GetValue("ProductId");
                        if (value != null) ret = value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }
                finally
                {
                    if (hklm != null)
                    {
                        hklm.Close();
                        hklm = null;
                    }
                }
                return ret;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Translate throws when a SID or name cannot be mapped. These helpers leave the exception
        /// to the calling workers, which catch it.
        /// </summary>
        private static NTAccount getNtAccount(string userSid)
        {
            SecurityIdentifier sid = new SecurityIdentifier(userSid);
            return getNtAccount(sid);
        }

        private static NTAccount getNtAccount(SecurityIdentifier Sid)
        {
            return (NTAccount)Sid.Translate(typeof(NTAccount));
        }

        private static SecurityIdentifier getSecurityIdentifier(string userName)
        {
            NTAccount account = new NTAccount(userName);
            return getSecurityIdentifier(account);
        }

        private static SecurityIdentifier getSecurityIdentifier(NTAccount Account)
        {
            return (SecurityIdentifier)Account.Translate(typeof(SecurityIdentifier));
        }
        #endregion
    }
}
