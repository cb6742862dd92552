using System.Windows.Forms;
using Microsoft.Win32;

namespace MessageViewer.Helpers
{
    /// <summary>The product's registry key, Software\&lt;company&gt;\&lt;product&gt;.</summary>
    public static class Reg
    {
        private static string _ProductKey
        {
            get { return @"Software\" + Application.CompanyName + @"\" + Properties.Resources.ShortProductName; }
        }

        /// <summary>The user's key, made when it does not exist yet.</summary>
        public static RegistryKey GetHKCURegistryKey(RegistryKeyPermissionCheck check)
        {
            return Registry.CurrentUser.CreateSubKey(_ProductKey, check);
        }

        /// <summary>The machine's key, or null when the product has none.</summary>
        public static RegistryKey GetHKLMRegistryKey(RegistryKeyPermissionCheck check)
        {
            return Registry.LocalMachine.OpenSubKey(_ProductKey, check);
        }
    }
}
