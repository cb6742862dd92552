/*
 * Detects the installed Word version once and uses it to decide which document conversions Word
 * can handle. The static constructor starts Word through COM to read its version; if that fails,
 * the version stays 0 and Register then registers no agents. Register pairs every supported input
 * extension with the output formats, and Create later builds a WordConverter for any input in the
 * same list. The version also selects the input list and enables PDF and XPS output.
 */
using System;
using System.Collections.Generic;
using Winnovative.PdfCreator;
using Zaltenor.Toys;
using Microsoft.Office.Interop.Word;
using System.Globalization;
using Word = Microsoft.Office.Interop.Word;


namespace Zaltenor.SmartFormats.Converters.MSOffice
{
    class HelperWord
    {

        /// <summary>
        /// Zero means Word could not be started or its version string could not be read.
        /// </summary>
        static float msword_version = 0.0f;
        static string[] word_ext = new string[] { "doc", "dot", "html", "txt", "rtf", "mht" };
        static string[] word12_ext = new string[] {
                                       "doc", "docx", "docm", "dot", "dotx", "dotm", "wri", "odt",
                                       "html", "txt", "rtf", "mht" };
        static HelperWord() {
            msword_version = 0.0f;
            try
            {
                VersionChecker vc = new VersionChecker();
                msword_version = vc.GetWordVersion();
                vc = null;
            }
            catch { }
        }
        /// <summary>
        /// Registers one agent per input/output pair; any exception is swallowed, so the pairs
        /// already added stay registered.
        /// </summary>
        public static void Register(Factory fac)
        {
            try
            {
                if (WordVersion > 0.0f)
                {
                    string[] arr = GetInFormats();
                    foreach (string format in arr)
                    {
                        RegisterConverterImpl(fac, format, "rtf");
                        RegisterConverterImpl(fac, format, "html");
                        RegisterConverterImpl(fac, format, "mht");
                        RegisterConverterImpl(fac, format, "txt");
                        // With Word 12 or later, "doc" gets rtf, html, mht, txt, pdf and xps
                        // agents, while "txt" gets rtf, html, mht and xps.
                        if (IsSupportPDF && format != "txt")
                        {
                            RegisterConverterImpl(fac, format, "pdf");
                        }
                        if (IsSupportXPS)
                        {
                            RegisterConverterImpl(fac, format, "xps");
                        }
                    }
                }
            }
            catch { }
        }
        private static void RegisterConverterImpl(Factory fac, string from, string to)
        {
            // Same-format pairs such as "rtf" to "rtf" are skipped, so those inputs get one agent
            // fewer.
            if (from != to)
            {
                fac.RegisterAgent(new Zaltenor.SmartFormats.Agents.MSOfficeAgent(from, to));
            }
        }

        #region HelperWord Methods
        public static IConverter Create(string from, string to)
        {
            // Only the input format is checked here; the target goes to WordConverter unchecked.
            List<string> allFormats = new List<string>(GetInFormats());
            if (allFormats.Contains(from))
            {
                return new WordConverter(from, to);
            }
            return null;
        }
        #endregion
        #region HelperFuncs

        public static float WordVersion
        {
            get {
                return msword_version;
            }
        }
        
        // ranges are: v8 = Office 97, v9 = Office 2000, v10 = Office XP, v11 = Office 2003
        internal static string[] GetInFormats() {
            // Versions below 12 get the shorter list, which lacks docx, docm, dotx, dotm, wri and
            // odt.
            if (WordVersion < 12)
            {
                return word_ext;
            }
            return word12_ext;
        }
        private static bool IsSupportPDF {
            get {
                return (WordVersion >= 12);
            }
        }
        private static bool IsSupportXPS {
            get {
                return (WordVersion >= 12);
            }
        }

        private class VersionChecker
        {
            public float GetWordVersion()
            {
                float version = 0;
                Microsoft.Office.Interop.Word.Application word = null;
                try
                {
                    // Starts a separate Word process only to read its Version string; the finally
                    // block quits it without saving.
                    word = new Microsoft.Office.Interop.Word.ApplicationClass();
                    string strv = word.Version;
                    // A fixed "." decimal separator parses a string such as "12.0" to 12.0 in any
                    // culture; a string that cannot be parsed gives 0.
                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";
                    if (!(float.TryParse(strv, NumberStyles.Float, nfi, out version)))
                    {
                        version = 0;
                    }
                }
                catch { }
                finally
                {
                    if (word != null)
                    {
                        object missing = Type.Missing;
                        object no = WdSaveOptions.wdDoNotSaveChanges;
                        word.Quit(ref no, ref missing, ref missing);
                        word = null;
                    }
                }
                return version;
            }
        }
        #endregion

    }
}
