/*
 * Message texts and composite format strings for LicenseValidator's log entries and exception
 * messages. The fields are static but not const, so they can be reassigned at run time before they
 * are used.
 */
using System.Runtime.InteropServices;

namespace QLM
{
    [ComVisible(false)]
    internal
    static class LVLocalizableStrings
    {
        /// <summary>
        /// {0} is the ComputerID of a cache item; one such line is written per item in the
        /// release-all report.
        /// </summary>
        public static string LV_Info_ReleaseLicenseForFormat = "Release license for ComputerID:{0}";
        public static string LV_Err_FailedFormat = "Failed: {0}";
        public static string LV_Info_RemoveActivationInfoFromCache = "Remove ComputerID:{0} activation info from cache";

        public static string LV_Err_ActivationKeyDoesNotExist = "Activation key does not exist";
        public static string LV_Err_ActivationKeyIsTrialKey = "Activation key is trial key";
        public static string LV_Err_FailToReleaseLicense = "Fail to release license. The QlmLicense does not return error message.";
        /// <summary>
        /// {0} is the computer ID and {1} is the message of the exception caught while calling the
        /// server.
        /// </summary>
        public static string LV_Err_FailToReleaseLicenseForFormat01 = "Fail to release license for ComputerID:{0} because {1}";
        public static string LV_Err_FailToReleaseLicenseForFormat02 = "Fail to release license for ComputerID:{0}\nThe QlmLicense does not construct the LicenseInfo object.";

        public static string LV_Err_CheckForUpdatesFailed = "Check for updates failed because {0}";
        /// <summary>
        /// ValidateLicenseAtStartup appends further text with placeholders {1} to {4} to this
        /// string, so a replacement text must keep only {0} for the appended indices to line up.
        /// </summary>
        public static string LV_Err_ValidateLicenseFailedBecauseFormat = "Validate license failed because {0}";
        public static string LV_Err_LicenseKeyIsEmpty = "License key is empty";
        public static string LV_Err_ActivateLicenseFailedBecauseFormat = "Activate license failed because {0}";

        public static string LV_Err_ActivationCacheIsNotSpecified = "activation cache is not specified";

        /// <summary>
        /// {0} is the activation cache path that File.Exists did not find.
        /// </summary>
        public static string LV_Err_ActivationCacheWasNotFound = "activation cache \"{0}\" was not found";
    }
}
