/*
 * Reads the local machine's profile list in two steps: CollectPcUsersSids returns the profile
 * subkey names, and CollectPcUsersAppDirs turns those names into the Local and Roaming folder
 * paths under each profile's directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Zaltenor.Utils
{
    /// <summary>
    /// The user profiles of this PC, as Windows lists them under ProfileList. Where that key does
    /// not exist, there are none.
    /// </summary>
    public static class PcUsersInfo
    {
        private const string ProfileListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        private const string UserSidPrefix = "S-1-5-21-";

        public static string[] CollectPcUsersSids()
        {
            List<string> sids = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProfileListKey))
            {
                if (key != null)
                {
                    // Matching ignores case, and only names with the S-1-5-21- prefix are kept, so
                    // built-in profiles such as S-1-5-18 are left out.
                    foreach (string name in key.GetSubKeyNames())
                        if (name.StartsWith(UserSidPrefix, StringComparison.OrdinalIgnoreCase))
                            sids.Add(name);
                }
            }
            // Empty when the ProfileList key cannot be opened.
            return sids.ToArray();
        }

        /// <summary>
        /// For each profile, its local and roaming application data folders.
        /// </summary>
        public static string[] CollectPcUsersAppDirs(string[] sids)
        {
            List<string> dirs = new List<string>();
            foreach (string sid in sids)
            {
                // A SID whose key or ProfileImagePath is missing or empty adds nothing, so the
                // result can hold fewer than two paths per SID.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProfileListKey + "\\" + sid))
                {
                    string profile = key == null ? null : key.GetValue("ProfileImagePath") as string;
                    if (string.IsNullOrEmpty(profile))
                        continue;
                    // The stored path may contain environment variables, which are expanded before
                    // the folders are joined.
                    profile = Environment.ExpandEnvironmentVariables(profile);
                    dirs.Add(Path.Combine(profile, "AppData", "Local"));
                    // The paths are only built here, not checked, so a listed folder need not
                    // exist.
                    dirs.Add(Path.Combine(profile, "AppData", "Roaming"));
                }
            }
            return dirs.ToArray();
        }
    }
}
