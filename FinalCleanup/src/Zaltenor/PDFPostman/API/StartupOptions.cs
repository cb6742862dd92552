/*
 * Persists installer options in one order: the constructor fixes the language and licence key,
 * callers set the remaining strings, then Save writes every option except the key into the global
 * file before writing the key alone into the file that CombineTargetOptionFilePath names. Callers
 * get both paths back.
 */
using System;
using System.IO;

namespace Zaltenor.PDFPostman.API
{
    /// <summary>
    /// First-start options that the installer hands over. Save writes them as "Name:value" lines
    /// into FileNameGlobal, and the licence key into a file of its own, which uninstall removes
    /// when the licence is released.
    /// </summary>
    public class StartupOptions
    {
        public const string FileNameGlobal = "StartupOptions.txt";
        private const string OptionFileExtension = ".txt";

        public StartupOptions(string userLang, string pidKey)
        {
            UserLang = userLang;
            PIDKey = pidKey;
        }

        public string UserLang { get; private set; }
        public string PIDKey { get; private set; }
        public string SupportPhone { get; set; }
        public string SupportWebLink { get; set; }
        public string SupportEmail { get; set; }
        public string ManufacturerWebLink { get; set; }
        public string ProductWebLink { get; set; }
        public string ByeNowWebLink { get; set; }
        /// <summary>
        /// The Enable flags are kept as strings and written exactly as given, with no check or
        /// conversion.
        /// </summary>
        public string EnableCheckForUpdatesUI { get; set; }
        public string EnableManualBugreportingUI { get; set; }
        public string EnableReleaseLicenseUI { get; set; }

        /// <summary>
        /// Writes into the existing directory and returns the paths written.
        /// </summary>
        public static string[] Save(StartupOptions options, string directory)
        {
            // Any existing file is overwritten. A missing directory makes this first write throw,
            // so neither file is written.
            string globalFile = Path.Combine(directory, FileNameGlobal);
            // A null property still writes its line with an empty value; for example, SupportPhone
            // null gives "SupportPhone:".
            File.WriteAllLines(globalFile, new string[] {
                "UserLang:" + options.UserLang,
                "SupportPhone:" + options.SupportPhone,
                "SupportWebLink:" + options.SupportWebLink,
                "SupportEmail:" + options.SupportEmail,
                "ManufacturerWebLink:" + options.ManufacturerWebLink,
                "ProductWebLink:" + options.ProductWebLink,
                "ByeNowWebLink:" + options.ByeNowWebLink,
                "EnableCheckForUpdatesUI:" + options.EnableCheckForUpdatesUI,
                "EnableManualBugreportingUI:" + options.EnableManualBugreportingUI,
                "EnableReleaseLicenseUI:" + options.EnableReleaseLicenseUI });

            string pidKeyFile = CombineTargetOptionFilePath(directory, "PIDKey");
            // A null key still creates this file, empty.
            File.WriteAllText(pidKeyFile, options.PIDKey ?? string.Empty);

            // The global file path comes first and the key file path second.
            return new string[] { globalFile, pidKeyFile };
        }

        public static string CombineTargetOptionFilePath(string directory, string optionName)
        {
            // For example, optionName "PIDKey" gives "PIDKey.txt" inside directory.
            return Path.Combine(directory, optionName + OptionFileExtension);
        }
    }
}
