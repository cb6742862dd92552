using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Zaltenor.Toys
{
    /// <summary>
    /// Opens files with the desktop's programs. On Windows the shell does it; elsewhere xdg-open,
    /// which Mono's own shell start does not reach.
    /// </summary>
    public static class ShellExecute
    {
        private static readonly string[] _execExtensions = {
            ".exe", ".com", ".bat", ".cmd", ".pif", ".scr", ".msi", ".msp", ".vbs", ".vbe", ".js", ".jse",
            ".wsf", ".wsh", ".hta", ".cpl", ".lnk", ".reg", ".ps1", ".jar", ".sh" };

        public static bool IsExecFileName(string fileName)
        {
            return Array.IndexOf(_execExtensions, (Path.GetExtension(fileName ?? string.Empty) ?? string.Empty).ToLowerInvariant()) >= 0;
        }

        /// <summary>A file with no program for it throws Win32Exception 1155 (no association).</summary>
        public static void Open(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            else
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
        }

        /// <summary>Starts a program with its arguments.</summary>
        public static void Open(string file, string arguments)
        {
            if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Environment.OSVersion.Platform != PlatformID.Win32NT)
                Process.Start(new ProcessStartInfo("mono", "\"" + file + "\" " + arguments) { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = true });
        }

        /// <summary>Lets the user choose the program that opens the file.</summary>
        public static void OpenWith(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + path);
            else
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
        }
    }
}
