/*
 * Holds the program's interface texts as public static string fields and lets them be written to a
 * plain text file or replaced from one. Save and Load both take their keys from Fields, which
 * reflects over this type, so the two always agree on the set of names. Save writes each field as
 * a name, a comma and a quoted value with line breaks escaped. Load reads every line, splits it
 * with _ParseName and _ParseValue, and assigns the value to the field of that name. The texts are
 * plain static fields read at the moment of use, so after a Load every later message in the
 * process shows the new text, including the error messages these two methods show themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MessageViewer
{
    /// <summary>
    /// Every public static string field is a replaceable interface text. The file holds one line
    /// per field in the form Name, "value".
    /// </summary>
    public static class LiteLocalizer
    {
        /// <summary>
        /// Gets localizer fields
        /// </summary>
        public static FieldInfo[] Fields
        {
            get
            {
                // Save and Load both work from this reflected list. A new public static field
                // therefore becomes a key automatically, and renaming a field makes existing files
                // miss it.
                return typeof(LiteLocalizer).GetFields(BindingFlags.Static | BindingFlags.Public);
            }
        }
        
        /// <summary>
        /// Separates a name from its value. Save writes it and both parsers split on it, so
        /// changing it changes the file format: lines in older files would then hold no separator,
        /// give empty names, and load nothing.
        /// </summary>
        private static char _split_char = ',';

        public static void Save(string tofile)
        {
            // Holds one line per field, in the order GetFields returns them. That order is not
            // guaranteed to be sorted, and Load does not depend on it, because it matches lines by
            // name.
            List<string> output = new List<string>();

            foreach(FieldInfo field in Fields)
            {
                try
                {
                    string name = field.Name;
                    // Every field here is a string, so the cast succeeds. A field holding null
                    // still fails at the Replace call below, and the handler then leaves it out of
                    // the file.
                    string value = field.GetValue(null) as string;

                    // For example: TextAppReady, "Ready"; line breaks are written as \r and \n so
                    // that each text stays on its own line.
                    output.Add( string.Format("{0}{1} \"{2}\"", name, _split_char, value.Replace("\r", "\\r").Replace("\n", "\\n")) );
                }
                catch
                {
                    // A field that cannot be written is skipped, so one bad value does not stop
                    // the rest of the save.
                    continue;
                }
            }

            try
            {
                // WriteAllLines creates the file or overwrites an existing one, so a save replaces
                // any earlier localization file at that path.
                File.WriteAllLines(tofile, output.ToArray());
            }
            catch(Exception ex)
            {
                // The caption comes from a field of this class, so it is whatever text the last
                // Load put there.
                Watcher.ShowError(LiteLocalizer.ErrCantSaveLocalization, ex.Message);
            }
        }

        /// <summary>
        /// The name is the text before the first comma, trimmed. A line without a comma gives an
        /// empty name, and Load skips it.
        /// </summary>
        private static string _ParseName(string src)
        {
            // Empty is also the result for null or empty lines, and Load treats an empty name as
            // no key.
            string result = string.Empty;

            if (!string.IsNullOrEmpty(src))
            {
                string[] splt = src.Split(_split_char);
                // A length above 1 means the line holds at least one comma. For example,
                // `TextAppReady, "Ready"` splits into `TextAppReady` and ` "Ready"`, and only the
                // first part is used.
                if (splt.Length > 1)
                {
                    result = splt[0];
                    // Trimming lets a file put spaces around the name. The lookup in Load still
                    // matches case exactly, because a Hashtable with no comparer compares string
                    // keys by ordinal equality.
                    result = result.Trim();
                }
            }

            return result;
        }

        /// <summary>
        /// The value is everything after the first comma, so commas inside the value are kept. All
        /// leading and trailing quotes are then removed: ` "a, b"` becomes `a, b`, and the \r and \n
        /// that Save wrote become line breaks again. A comma at the end of the line gives an empty
        /// value.
        /// </summary>
        private static string _ParseValue(string src)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(src))
            {
                int index = src.IndexOf(_split_char);
                // The pre-increment moves past the comma before the bounds test. If the comma is
                // the last character, the test fails and the result stays empty.
                if ((-1 != index) && ((++index) < src.Length))
                {
                    result = src.Substring(index);
                    // Trim runs before the quotes are removed, so spaces inside the quotes
                    // survive: ` "Version: "` gives `Version: `, which keeps the trailing space
                    // that TextAboutVersion has.
                    result = result.Trim();
                    result = result.TrimStart('\"');
                    result = result.TrimEnd('\"');
                    // Only the two-character sequences backslash-r and backslash-n are turned back
                    // into breaks; any other backslash stays as written.
                    result = result.Replace("\\r", "\r").Replace("\\n", "\n");
                }
            }

            return result;
        }

        /// <summary>
        /// Names that match no field are ignored, and fields that are not in the file keep their
        /// current texts. If the file cannot be read, an error is shown and no text changes.
        /// </summary>
        public static void Load(string fromfile)
        {
            string[] stringlist = null;
            FieldInfo[] fieldInfos = Fields;
            Hashtable tblFields;

            try
            {
                stringlist = File.ReadAllLines(fromfile);
            }
            catch(Exception ex)
            {
                Watcher.ShowError(LiteLocalizer.ErrCantLoadLocalization, ex.Message);
                // Returning here leaves every field as it was, so a file that cannot be read
                // changes nothing.
                return;
            }

            // The name-to-field table is built once, so each line costs a single lookup. Field
            // names are unique within the type, so Add never meets a duplicate key.
            tblFields = new Hashtable();
            foreach(FieldInfo field in fieldInfos)
            {
                tblFields.Add(field.Name, field);
            }

            // Lines are applied in file order, so when a name appears twice, the later line wins.
            foreach(string src in stringlist)
            {
                try
                {
                    string name = _ParseName(src);
                    string value = _ParseValue(src);

                    // A line that has a name but no value, such as `TextAppReady,`, still passes
                    // this test and sets that text to empty.
                    if (!string.IsNullOrEmpty(name))
                    {
                        // The Hashtable indexer returns null for an unknown key and does not
                        // throw, so names that are not fields fall through here.
                        FieldInfo fieldInfo = tblFields[name] as FieldInfo;
                        if (null != fieldInfo)
                            fieldInfo.SetValue(null, value);
                    }
                }
                catch
                {
                    // A line that fails to apply is skipped, and the rest of the file still loads.
                    continue;
                }
            }
        }

        // General ////////////////////////////////////////////////////////////////////////////
        
        public static string        DefaultErrorCaption                     = "An error has occurred during program execution";
        // ///////////////////////////////////////////////////////////////////////////////////
        
        public static string        OpenMessageTaskCaption                  = "Reading file...";
        public static string        LicUnprotectedSN                        = "Unprotected";
        // ///////////////////////////////////////////////////////////////////////////////////
          
        public static string        FormCaptionAbout                        = "About";
        public static string        FormCaptionCrash                        = "Error report";
        public static string        FormCaptionRegistration                 = "Registration";
        public static string        FormCaptionInfo                         = "Information";
        public static string        FormCaptionMsgFileTree                  = "Message File Tree";
        // ///////////////////////////////////////////////////////////////////////////////////

        public static string        Form_FileAssoc_Caption                  = "File associations";
        /// <summary>
        /// This value holds commas and \r\n pairs. Save writes each pair as escapes, so the text
        /// stays on one line. Load keeps the commas, because only the first comma on the line
        /// separates the name.
        /// </summary>
        public static string        Form_FileAssoc_Question                 = "MessageViewer is not currently the Windows default application for opening .MSG and .EML files.\r\nThis means that if you click on a .MSG or .EML file it will not automatically open in MessageViewer. To open messages with MessageViewer, you will need to start the software, go to Files>Open and select the file you wish to open.\r\n\r\nDo you want us to change these settings, so that MessageViewer can open .MSG and .EML files whenever you click on them?";
        public static string        Form_FileAssoc_Show                     = "Don't show this dialog at start up.";
        public static string        Form_FileAssoc_Already                  = "You have already associated file extensions.";
        public static string        Form_FileAssoc_ErrDuringAss             = "Unable to associate file extension!";
        public static string        Form_FileAssoc_ErrDuringCheck           = "Unable to check file extension association!";
        // ///////////////////////////////////////////////////////////////////////////////////

        public static string        Form_Evaluation_Caption                 = "Evaluation copy";
        /// <summary>
        /// Replacement texts must keep the {0} and {1} placeholders.
        /// </summary>
        public static string        Form_Evaluation_Message1                = "You are using trial copy of {0}. Your trial period will expire after {1} days.";
        /// <summary>
        /// Like Message1, this text carries a {0} placeholder.
        /// </summary>
        public static string        Form_Evaluation_Message2                = "You are using trial copy of {0}. Unfortunately, your trial period is expired and you can't use the application.";
        public static string        Form_Evaluation_BtnBuy                  = "Buy now";
        public static string        Form_Evaluation_BtnKey                  = "Enter your key";
        // ///////////////////////////////////////////////////////////////////////////////////
        
        public static string        Form_MainForm_Menu_File                 = "&File";
        public static string        Form_MainForm_Menu_View                 = "&View";
        public static string        Form_MainForm_Menu_Help                 = "&Help";
        public static string        Form_MainForm_Menu_File_Open            = "&Open";
        public static string        Form_MainForm_Menu_File_Close           = "&Close";
        public static string        Form_MainForm_Menu_File_Print           = "&Print";
        public static string        Form_MainForm_Menu_File_CheckFileAssociation = "Check file &associations";
        public static string        Form_MainForm_Menu_File_Exit            = "E&xit";
        public static string        Form_MainForm_Menu_View_Plain           = "&Plain text body";
        public static string        Form_MainForm_Menu_Transport_Header     = "&Transport Header";
        public static string        Form_MainForm_Menu_DisplayRemoteImages  = "Display remote images";
        public static string        Form_MainForm_Menu_Help_About           = "&About";
        public static string        Form_MainForm_Menu_Help_BuyNow          = "&BuyNow!";
        public static string        Form_MainForm_Menu_Help_Registration    = "&Registration";
        public static string        Form_MainForm_Menu_Help_StartLoging     = "&Start logging";
        public static string        Form_MainForm_Menu_Help_OpenLogFile     = "Open log &file";
        public static string        Form_MainForm_Menu_Help_CheckUpdateNow  = "Check &update now";
        public static string        Form_MainForm_Menu_Help_ConfigureUpdate = "&Configure update";
        public static string        Form_MainForm_Printing                  = "The document is printing...";

        // General ////////////////////////////////////////////////////////////////////////////
        
        public static string        CtlTextSendReport                       = "Send report to support";
        public static string        CtlTextCaptionWait                      = "Wait...";
        public static string        CtlTextApply                            = "Apply";
        public static string        CtlTextCancel                           = "Cancel";
        public static string        CtlTextContinue                         = "Continue";
        public static string        CtlTextExit                             = "Exit";
        public static string        CtlTextActivate                         = "Activate";
        public static string        CtlTextClose                            = "Close";

        // Errors ////////////////////////////////////////////////////////////////////////////

        public static string        ErrUnknown                              = "Unknown error";
        public static string        ErrCantSaveAttachment                   = "Unable to save attachment";
        public static string        ErrCantOpenAttachment                   = "Unable to open attachment";
        public static string        ErrCantSaveAttachmentIconToTemp         = "Unable to save attachment icon to temporary folder";
        public static string        ErrMVCOMWrongVersion                    = "A version of MVCOM library which is currently installed is older than required";
        public static string        ErrCantSendErrorReport                  = "Unable to send error report";
        public static string        ErrCantSaveLocalization                 = "Unable to save localization file";
        /// <summary>
        /// ErrCantSaveLocalization and ErrCantLoadLocalization are shown by Save and Load in this
        /// class. A loaded file can therefore change how its own later failures are reported.
        /// </summary>
        public static string        ErrCantLoadLocalization                 = "Unable to load localization file"; 
        public static string        ErrUnableToActivate                     = "Unable to activate application";
        public static string        ErrCantOpenFile                         = "Unable to open file";
        public static string        ErrNoInet                               = "Internet connection is not available";
        public static string        ErrRegExpired                           = "Unfortunately, trial period has expired. You can't continue using this application.";
        /// <summary>
        /// Context.OpenMailFile reads ErrNotSupFormat and ErrCantReadMessage each time it shows
        /// them, so a Load applies to the next opened file without a restart.
        /// </summary>
        public static string        ErrNotSupFormat                         = "Given file format is not supported!";
        public static string        ErrCantReadMessage                      = "Unable to read message from file!";

        // About form ////////////////////////////////////////////////////////////////////////

        public static string        TextAboutVersion                        = "Version: ";
        public static string        TextAboutLicense                        = "License: ";
        public static string        TextAboutLicExpired                     = "Registration has expired";
        public static string        TextAboutLicTrial                       = "Trial registration, days left ";
        public static string        TextAboutLicNone                        = "Unregistered";
        

        public static string        TextMailNoSubject                       = "<without subject>";
        
        public static string        TextAppReady                            = "Ready";
        public static string        TextAppPrinting                         = "Printing...";

        // Registration //////////////////////////////////////////////////////////////////////

        public static string        TextRegDesc                             = "Please enter the registration key to activate the application";
        public static string        TextRegSerKey                           = "Registration key";
        public static string        TextRegWait                             = "Checking registration, please wait";
        /// <summary>
        /// This text uses \n alone. Save escapes \r and \n one at a time, so a text with only \n is
        /// written and read back with the same breaks.
        /// </summary>
        public static string        TextRegFail                             = "Registration failed for one of the following reasons:\n\n- Registration server is inaccessible due to network configuration;\n- Registration key is invalid.\n\n";
        public static string        TextRegOnlineError                      = "Online registration reported: ";
        public static string        TextRegOnlineNoError                    = "Online registration reported no errors.\n";
        public static string        TextRegOfflineError                     = "Offline registration reported: ";
        public static string        TextRegOfflineNoError                   = "Offline registration reported no errors.\n";
        public static string        TextRegSuccess                          = "Registration succeeded";
        public static string        TextRegValidationError                  = "License validation failed.";
        public static string        TextRegProtectionError                  = "Protection error.";
        public static string        TextRegDllCRCError                      = "Protection module DLL has wrong CRC!.";
        /// <summary>
        /// The trailing space sits inside the quotes when saved, so Load keeps it.
        /// </summary>
        public static string        TextRegDllNotExists                     = "Unable to find protection module DLL "; 
        public static string        TextRegQLMLoadErr                       = "Unable to load QLM";


        // Logic Protection messages /////////////////////////////////////////////////////////

        public static string        TextLP00                                = "Invalid registration key.";
        public static string        TextLP01                                = "Validation complete. Status is OK.";
        public static string        TextLP02                                = "The number of activations has been exceeded.";
        public static string        TextLP03                                = "The number of licenses has been exceeded!";
        public static string        TextLP04                                = "This serial number is blocked.";
        public static string        TextLP05                                = "Wrong password. Please verify password or contact software vendor and try again.";
        public static string        TextLP06                                = "Payment is not registered. Please check payment or contact software vendor and try again.";
        public static string        TextLP07                                = "SaaS period has expired. Please verify payment or contact software vendor and try again.";
        public static string        TextLP08                                = "Application is not activated!";
        public static string        TextLP09                                = "Number of runs is exceeded.";
        public static string        TextLP10                                = "Allowed time is exceeded.";
        public static string        TextLP11                                = "Payment for module is not found. Please check payment or contact software vendor and try again.";
        public static string        TextLP12                                = "Activation has been completed successfully!";
        public static string        TextLP13                                = "Sorry. Invalid activation code.\nActivation failed.";
        public static string        TextLP14                                = "Sorry. Activation server is unreachable. \nActivation failed.";
        public static string        TextLP15                                = "Application is already activated.";
        public static string        TextLP16                                = "Sorry. Invalid phone activation code.\nActivation failed.";
        public static string        TextLP17                                = "Internet connection is not available. \nDo you want to establish the default internet connection?";
        public static string        TextLP18                                = "Sorry, internet connection is not available.";
        public static string        TextLP19                                = "Password and Confirm Password values do not match. Please check and try again.";
        public static string        TextLP20                                = "Sorry. The trial period has expired. You need to purchase and activate this application to continue using it.";
        public static string        TextLP21                                = "Please verify activation code.";

        public static string        TextLP22                                = "Package information dialog";
        public static string        TextLP23                                = "Activation Dialog";
        public static string        TextLP24                                = "Phone Activation Dialog";
        public static string        TextLP25                                = "Logic Protect by Logic Software Inc.";
        /// <summary>
        /// The \n\r pairs here are escaped one character at a time, so they are written and read
        /// back in the same order.
        /// </summary>
        public static string        TextLP26                                = "A new product version is available at the URL: \n\r\n\r";
        public static string        TextLP27                                = "\n\r \n\rWould you like to download the new version ? \n\r";
        public static string        TextLP28                                = "New product version";
        public static string        TextLP29                                = "Product information message";
        public static string        TextLP30                                = "User information message";
        public static string        TextLP31                                = "Server response timeout!";
        public static string        TextLP32                                = "Wrong Serial Number or Product Name !";
        public static string        TextLP33                                = "Sorry, you have invalid serial number. \nPlease contact support@vendor.example";
        public static string        TextLP34                                = "Sorry, you have to upgrade for more licenses. \nPlease contact support@vendor.example";
        public static string        TextLP35                                = "Invalid server response!";
        /// <summary>
        /// This text is the same as TextLP32, but the two are separate keys, so a file can set them
        /// to different texts.
        /// </summary>
        public static string        TextLP36                                = "Wrong Serial Number or Product Name !";
        public static string        TextLP37                                = "LogicProtect system message";
        /// <summary>
        /// The %d is plain text to string.Format, which treats only {n} items as placeholders.
        /// </summary>
        public static string        TextLP38                                = "- SaaS period will expire in %d days.";
        public static string        TextLP39                                = "- SaaS period expired.";
        public static string        TextLP40                                = "There is no SaaS information in the license file.";
        public static string        TextLP41                                = "Logic Protect SaaS Reactivation.";
        public static string        TextLP42                                = "Sorry, your system date/time is invalid. Please adjust.";
        
        // Other /////////////////////////////////////////////////////////////////////////////

        public static string        AskTextFileExistOverrwrite              = "The same file name already exists. Do you want to replace it?";
        public static string        AskCaptionFileExistOverrwrite           = "Confirm";

        // Tips //////////////////////////////////////////////////////////////////////////////
        
        public static string        TipTOpenFile                = "Open message file";
        /// <summary>
        /// Each TipT field in this group has a TipC field with the same suffix.
        /// </summary>
        public static string        TipCOpenFile                = "This button will let you to choose file and open it for viewing.";
        public static string        TipTPrintMail               = "Print mail";
        public static string        TipCPrintMail               = "This button will let you to choose printer and print current mail.";
        public static string        TipTNavigate                = "Navigate";
        public static string        TipCNavigate                = "This button will open a file specified in navigate bar.";
        public static string        TipTStop                    = "Stop process";
        public static string        TipCStop                    = "This button stops current process, like loading a large message file.";

        // Messages //////////////////////////////////////////////////////////////////////////

        public static string        TrialAttachDisabled         = "You are using MessageViewer Lite 24 in trial mode. Please purchase full version to access message attachments.";
        public static string        ConfigIncorrect             = "Application configuration is incorrect. Please reinstall application.";

        // Message view actions //////////////////////////////////////////////////////////////

        public static string        ContextMenu_Copy                        = "Copy";
        public static string        Action_OpenAtt_Name                     = "Open attachment";
        public static string        Action_OpenAtt_CantOpenAttachment       = "Unable to open attachment";
        /// <summary>
        /// The inner quotes survive a round trip. Save writes the text as `"The file "{0}" already
        /// ..."`, and Load strips quotes only at the two ends, so the quotes around {0} stay.
        /// </summary>
        public static string        Action_OpenAtt_Exists                   = "The file \"{0}\" already exists. Do you want to replace it?";
        public static string        Action_OpenAtt_ExeOpenWrnCaption        = "Warning";
        public static string        Action_OpenAtt_ExeOpenWrn               = "The attachment is a program, which may harm your computer. Do you want to run it?";
        public static string        Action_OpenMail_Name                    = "Open message";
        public static string        Action_OpenMail_Description             = "Opens the message in a window of its own";
        /// <summary>
        /// This is the last text key. Any public static string field added to this class also
        /// becomes a key that Save writes and Load accepts.
        /// </summary>
        public static string        Action_PrintMail_DefaultPrinterIsAbsent = "No printer is installed.";
    }
}
