using System;
using System.Windows.Forms;
using Microsoft.Win32;
using MessageViewer.Helpers;

namespace MessageViewer.GUI
{
    /// <summary>Makes this program the one that opens .msg and .eml files for the user.</summary>
    public static class FileAssociationsForm
    {
        private static readonly string[] _extensions = { ".msg", ".eml" };
        private const string ClassesKey = @"Software\Classes\";

        private static string _ProgId(string extension)
        {
            return Properties.Resources.ShortProductName + extension;
        }

        private static string _OpenCommand
        {
            get { return "\"" + Folder.GetApplicationPath() + "\" \"%1\""; }
        }

        /// <summary>Whether both extensions already open with this program.</summary>
        public static bool CheckAssociation()
        {
            try
            {
                foreach (string extension in _extensions)
                {
                    using (RegistryKey type = Registry.CurrentUser.OpenSubKey(ClassesKey + extension))
                    {
                        string progId = type == null ? null : type.GetValue(null) as string;
                        if (string.IsNullOrEmpty(progId))
                            return false;
                        using (RegistryKey command = Registry.CurrentUser.OpenSubKey(ClassesKey + progId + @"\shell\open\command"))
                        {
                            if (command == null || !string.Equals(command.GetValue(null) as string, _OpenCommand, StringComparison.OrdinalIgnoreCase))
                                return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Watcher.ShowError(LiteLocalizer.Form_FileAssoc_ErrDuringCheck, ex.Message);
                return false;
            }
        }

        /// <summary>Asks, and on Yes registers both extensions for this program.</summary>
        public static void Run()
        {
            if (DialogResult.Yes != Watcher.ShowAsk(LiteLocalizer.Form_FileAssoc_Caption, LiteLocalizer.Form_FileAssoc_Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                return;
            try
            {
                foreach (string extension in _extensions)
                {
                    using (RegistryKey type = Registry.CurrentUser.CreateSubKey(ClassesKey + extension))
                        type.SetValue(null, _ProgId(extension));
                    using (RegistryKey command = Registry.CurrentUser.CreateSubKey(ClassesKey + _ProgId(extension) + @"\shell\open\command"))
                        command.SetValue(null, _OpenCommand);
                }
            }
            catch (Exception ex)
            {
                Watcher.ShowError(LiteLocalizer.Form_FileAssoc_ErrDuringAss, ex.Message);
            }
        }
    }
}
