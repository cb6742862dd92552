/*
 * Holds fixed values for a licensing layer. One class has user-facing message templates with
 * string.Format placeholders, and the other exposes keys, identifiers and version numbers through
 * read-only getters over private fields. Of these values, the shown cleanup action reads only
 * ProductGUIDPersistenceKey, which it uses as the file name to search for under IsolatedStorage
 * folders. Both classes are marked as not visible to COM.
 */
using System.Runtime.InteropServices;
using System.Reflection;

namespace QLM
{
    /// <summary>
    /// The fields are public, static and not readonly, so any code can reassign a template at
    /// runtime. Each {0} or {1} must get a matching argument in string.Format, or a FormatException
    /// is thrown.
    /// </summary>
    [ComVisible(false)]
    static class LVLocalizableStrings
    {
        public static string LV_Info_ReleaseLicenseForFormat = "Release license for ComputerID:{0}";
        public static string LV_Err_FailedFormat = "Failed: {0}";
        public static string LV_Info_RemoveActivationInfoFromCache = "Remove ComputerID:{0} activation info from cache";
        public static string LV_Err_ActivationKeyDoesNotExist = "Activation key does not exist";
        public static string LV_Err_ActivationKeyIsTrialKey = "Activation key is trial key";
        public static string LV_Err_FailToReleaseLicense = "Fail to release license. The QlmLicense does not return error message.";
        public static string LV_Err_FailToReleaseLicenseForFormat01 = "Fail to release license for ComputerID:{0} because {1}";
        /// <summary>
        /// The embedded \n splits this message over two lines.
        /// </summary>
        public static string LV_Err_FailToReleaseLicenseForFormat02 = "Fail to release license for ComputerID:{0}\nThe QlmLicense does not construct the LicenseInfo object.";
        public static string LV_Err_CheckForUpdatesFailed = "Check for updates failed because {0}";
        public static string LV_Err_ValidateLicenseFailedBecauseFormat = "Validate license failed because {0}";
        public static string LV_Err_LicenseKeyIsEmpty = "License key is empty";
        public static string LV_Err_ActivateLicenseFailedBecauseFormat = "Activate license failed because {0}";
        public static string LV_Err_ActivationCacheIsNotSpecified = "activation cache is not specified";
        public static string LV_Err_ActivationCacheWasNotFound = "activation cache \"{0}\" was not found";
    }

    /// <summary>
    /// Callers get every value through a getter, so the backing fields below are not reachable from
    /// outside the class.
    /// </summary>
    [ComVisible(false)]
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    static class Const
    {
        private const string _QlmFingerprintPassKey = "<FINGERPRINT_PASS_KEY>";
        public static string QlmFingerprintPassKey { get { return _QlmFingerprintPassKey; } }

        private const uint _QlmFingerPrint32 = 3323662346;
        public static uint QlmFingerPrint32 { get { return _QlmFingerPrint32; } }
        
        private const uint _QlmFingerPrint64 = 2009869733;
        public static uint QlmFingerPrint64 { get { return _QlmFingerPrint64; } }


        private const string _BuiltinTrialKey = "<BUILTIN_TRIAL_KEY>";
        public static string BuiltinTrialKey { get { return _BuiltinTrialKey; } }



        private const string _CommunicationEncryptionKey = "<COMMUNICATION_ENCRYPTION_KEY>";
        public static string CommunicationEncryptionKey { get { return _CommunicationEncryptionKey; } }

        private const string _ZaltenorWebServiceUrl = "http://license.example/qlmwebservice/qlmservice.asmx";
        public static string ZaltenorWebServiceUrl { get { return _ZaltenorWebServiceUrl; } }

        /// <summary>
        /// Unlike its neighbours this is a static field, not a const, but no setter is exposed, so
        /// callers can only read it through ProductID.
        /// </summary>
        static private int _ProductID = 3;
        private const string _ProductName = @"PDFPostman";

        public static int ProductID { get { return _ProductID; } }
        public static string ProductName { get { return _ProductName; } }

        private const string _ProductEncryptionKey = "<PRODUCT_ENCRYPTION_KEY>";
        public static string ProductEncryptionKey { get { return _ProductEncryptionKey; } }

        /// <summary>
        /// FinalCleanupAction matches this string as an exact file name, ignoring case, when it
        /// collects license key files to delete.
        /// </summary>
        private const string _ProductGUIDPersistenceKey = "{C88DE0E3-23EA-4C18-A3C4-4738B21BC202}";
        public static string ProductGUIDPersistenceKey { get { return _ProductGUIDPersistenceKey; } }

        private const string _PublicKey = "JXDXba6LXAvNJA==";
        public static string PublicKey { get { return _PublicKey; } }


        /// <summary>
        /// The getter below returns this same array instance, so a caller that changes an element
        /// changes it for every other caller.
        /// </summary>
        private static string[] _OldTrialKeys = new string[]{

            @"<OLD_TRIAL_KEY_1>",

            @"<OLD_TRIAL_KEY_2>",

            @"<OLD_TRIAL_KEY_3>",
 
            @"<OLD_TRIAL_KEY_4>",

            @"<OLD_TRIAL_KEY_5>",

            @"<OLD_TRIAL_KEY_6>",

            @"<OLD_TRIAL_KEY_7>",

        };
        public static string[] OldTrialKeys { get { return _OldTrialKeys; } }

        /// <summary>
        /// Together these two getters give a fixed version of 1.0.
        /// </summary>
        public static int QlmProductVersionMajor { get { return 1; } }
        public static int QlmProductVersionMinor { get { return 0; } }
    }
}
