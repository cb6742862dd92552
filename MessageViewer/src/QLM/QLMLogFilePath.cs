/*
 * Builds a per-process log file path in the given folder. The file name joins the current local
 * date, in year.month.day form, with the process ID, so a process with ID 4242 gets a name ending
 * _PID4242.LOG.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Reflection;

namespace QLM
{
    [ComVisible(false)]
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    internal static class QLMLogFilePath
    {
        internal static string Generate(string logsDir)
        {
            return doGenerate(logsDir);
        }

        private static string doGenerate(string logsDir)
        {
            string pid = string.Format("QLMLog_{0:yyyy.MM.dd}_PID{1}.LOG", DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id);
            return Path.Combine(logsDir, pid);
        }
    }
}
