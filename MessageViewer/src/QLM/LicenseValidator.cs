/*
 * A single process-wide QlmLicense object is wrapped here to validate, activate and release this
 * product's license keys and to ask the server for updates. Each constructor call defines the
 * product on that shared object and sets its public key, key storage scope and web service, while
 * the object itself is created lazily by the QlmLicense property. The static
 * LicenseValidatorVersion decides how the computer ID sent to the server is built. Startup
 * validation switches it to 1 when a key passes only against the standard machine ID, and releases
 * set it back to 2. Activation and release keep an optional activation cache file in step with the
 * server.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Net;
using System.Reflection;
using DevExpress.XtraEditors;
using System.Runtime.InteropServices;
using QlmLicenseLib;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Zaltenor.Toys;

namespace QLM
{
    #region LicenseValidator class
    /// <summary>
    /// Instances hold per-validation results and the activation cache path. The QlmLicense object,
    /// the log file path and the validator version are static and shared by all instances.
    /// </summary>
    [ComVisible(false)]
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
    internal class LicenseValidator
    {
        #region Static LicenseValidator variables

        /// <summary>
        /// This is the QlmLicense object
        /// </summary>
        static private QlmLicenseLib.QlmLicense license = null;

        /// <summary>
        /// This is the license validator log file
        /// </summary>
        static private string qlmLogFile;

        #endregion Static LicenseValidator variables

        #region Public static LicenseValidator variables

        /// <summary>
        /// Value 2 makes GetLicenseLinkId use the machine or user name, and any other value makes
        /// it use the standard machine ID. The const below is a compile-time value, so this
        /// initializer sees 2 even though the const is declared after it.
        /// </summary>
        public static int LicenseValidatorVersion = defaultLicenseValidatorVersion;
        private const int defaultLicenseValidatorVersion = 2;

        #endregion Public static LicenseValidator variables

        #region Static LicenseValidator method

        /// <summary>
        /// Called after successful releases so that later computer IDs are again built the
        /// version-2 way.
        /// </summary>
        public static void ResetValidatorVersion()
        {
            LicenseValidatorVersion = defaultLicenseValidatorVersion;
        }

        #endregion Static LicenseValidator method

        #region Constructors

        public LicenseValidator() : this(string.Empty, string.Empty)
        {
        }
        public LicenseValidator(string qlmLogFile) : this(string.Empty, qlmLogFile)
        {
        }
        public LicenseValidator(string activationCache, string qlmLogFile) : this(activationCache, qlmLogFile, QlmLicenseLib.EStoreKeysOptions.eStoreKeysAllUsers)
        {
        }
        /// <summary>
        /// Writes the log path straight into the static field, not through QlmLogFile, so a
        /// QlmLicense object that already exists keeps its old LogFile. The first construction also
        /// creates the shared QlmLicense object through the property.
        /// </summary>
        private LicenseValidator(string activationCache, string logFile, EStoreKeysOptions storeKeysOptions)
        {
            this.activationCache = activationCache;
            LicenseValidator.qlmLogFile = logFile;
            // The major and minor numbers come from CurrentProductVersion, which forces them to
            // the values in Const. The first read of that property here caches the version for
            // this instance.
            QlmLicense.DefineProduct(Const.ProductID,
                                     Const.ProductName,
                                     CurrentProductVersion.Major,
                                     CurrentProductVersion.Minor,
                                     Const.ProductEncryptionKey,
                                     Const.ProductGUIDPersistenceKey);
            QlmLicense.PublicKey = Const.PublicKey;
            // Set the Store Keys Options
            QlmLicense.StoreKeysOptions = storeKeysOptions;
            QlmLicense.DefaultWebServiceUrl = Const.ZaltenorWebServiceUrl;

            // Disable 100-Continue handling for POST reqquests sent by QLM license IIS server
            // The .NET Framework action in response to a 100-Continue response is to resend the 
            // POST request without the Expect: 100-Continue header.
            // However, this actually causes the POST request to be resent twice: the first time 
            // on the already open connection and the second time on a new connection that 
            // includes the Expect: 100-Continue header. This results in the double request problem.
            // https://docs.microsoft.com/en-us/previous-versions/dotnet/articles/800859(v=msdn.10)
            ServicePointManager.Expect100Continue = false;
        }

        #endregion Constructors
        #region Public data
        private bool _isEvaluation = false;
        private bool _evaluationExpired = true;
        /// <summary>
        /// Stays -1 until an unexpired evaluation key validates, and later validations do not reset
        /// it.
        /// </summary>
        private int _evaluationRemainingDays = -1;
        private int _validateLicenseStatus = 0;
        private string _validateLicenseStatusMessage = string.Empty;
        private Version m_CurrentProductVersion = null;
        /// <summary>
        /// Sent to the server as the client version string on every activation.
        /// </summary>
        private string qlmVersion = "5.0.00";
        /// <summary>
        /// Sent to the server with every activation.
        /// </summary>
        private string qlmUserData = string.Empty;
        #endregion
        #region Public properties

        public string QlmVersion
        {
            get { return qlmVersion; }
            set { qlmVersion = value; }
        }
        /// <summary>
        /// use custom user data string
        /// </summary>
        public string QlmUserData
        {
            get { return qlmUserData; }
            set { qlmUserData = value; }
        }
        /// <summary>
        /// Path of the activation cache file. When it is empty, activation records nothing, a
        /// single release skips the cache lookup, and releasing all licenses throws.
        /// </summary>
        private string activationCache;

        public static string QlmLogFile
        {
            get { return qlmLogFile; }
            // Also updates a QlmLicense object that already exists; otherwise the QlmLicense
            // getter applies the path when it creates the object.
            set { qlmLogFile = value; if (license != null) license.LogFile = qlmLogFile; }
        }

        /// <summary>
        /// Uppercases the key and then removes every character outside A–Z and 0–9. For example,
        /// "abcd-ef12 34" becomes "ABCD-EF12 34" and then "ABCDEF1234". Null or empty input gives
        /// an empty string.
        /// </summary>
        public static string CorrectActivationKey(string activationKey)
        {
            if (String.IsNullOrEmpty(activationKey)) return string.Empty;
            activationKey = activationKey.ToUpperInvariant();

            activationKey = Regex.Replace(activationKey,
                                          "[^A-Za-z0-9]",
                                          string.Empty);

            return activationKey;
        }

        public static string GetBuiltinTrialKey()
        {
            return Const.BuiltinTrialKey;
        }

        public static bool IsBuiltinTrialKey(string key)
        {
            // Exact comparison with no normalization, so a lowercase or hyphenated copy of the
            // trial key does not match, and null gives false.
            return key == GetBuiltinTrialKey();
        }

        #endregion Public properties

        #region Public method

        // Configure the Proxy setting (as an option)
        // - Proxy domain name
        // - Proxy username
        // - Proxy password
        // Proxy domain name and proxy username are required to access web proxy server
        public void SetProxySettings(string ProxyDomain, string ProxyUser, string ProxyPassword)
        {
            // Settings are applied only when both the domain and the user are non-empty, and the
            // password may be empty. Otherwise nothing changes, and any earlier proxy settings
            // stay in force.
            if (!(String.IsNullOrEmpty(ProxyDomain) || String.IsNullOrEmpty(ProxyUser)))
            {
                QlmLicense.ProxyDomain = ProxyDomain;
                QlmLicense.ProxyUser = ProxyUser;
                QlmLicense.ProxyPassword = ProxyPassword;
                QlmLicense.UseProxyServer = true;
            }
        }

        /// <summary>
        /// This method will validate the license at startup of the program 
        /// </summary>
        /// <returns>license status true = ok / false = not ok</returns>
        public bool ValidateLicenseAtStartup(ref bool needsActivation, string storedActivationKey, string storedComputerKey)
        {
            // The computer ID is derived first, and the built-in trial key is used when nothing is
            // stored or an old trial key is found. The key is then validated, and on failure it is
            // retried against the standard machine ID. Any exception is rethrown as
            // ValidateLicenseException that carries the keys and the ID.
            using (MessageViewer.Helpers.Log log = new MessageViewer.Helpers.Log("LicenseValidator.ValidateLicenseAtStartup()"))
            {
                needsActivation = false;
                bool bResult = false;

                string machineID = null;

                string activationKey = null;
                string computerKey = null;

                try
                {
                    if (!string.IsNullOrEmpty(storedActivationKey))
                    {
                        activationKey = storedActivationKey;
                    }

                    if (!string.IsNullOrEmpty(storedComputerKey))
                    {
                        computerKey = storedComputerKey;

                    }

                    bool isTerminalServer = false;
                    // Uses the raw stored key, which may be empty, not the trial key chosen below.
                    // Under version 2 this also validates that key on the shared object to read a
                    // feature, and the returned flag limits terminal server instances.
                    machineID = GetLicenseLinkId(storedActivationKey, ref isTerminalServer);
                    QlmLicense.LimitTerminalServerInstances = isTerminalServer;

                    bool isActivationKeyEmpty = string.IsNullOrEmpty(activationKey);
                    bool isChunkKeyEmpty = string.IsNullOrEmpty(computerKey);


                    bool isTrialKeyMigration = false;
                    string oldTrialKey = String.Empty;
                    // For each old key, the computer key is checked before the activation key, and
                    // the first match ends the search.
                    foreach (String trialKey in Const.OldTrialKeys)
                    {
                        if (string.Equals(computerKey, trialKey, StringComparison.Ordinal))
                        {
                            oldTrialKey = trialKey;
                            isTrialKeyMigration = true;
                            break;
                        }
                        if (string.Equals(activationKey, trialKey, StringComparison.Ordinal))
                        {
                            oldTrialKey = trialKey;
                            isTrialKeyMigration = true;
                            break;
                        }
                    }

                    log.Info(String.Format("Stored activation key is {0}", (isActivationKeyEmpty ? "[Empty]" : activationKey)));
                    log.Info(String.Format("Stored computer key is {0}", (isChunkKeyEmpty ? "[Empty]" : computerKey)));
                    if (isTrialKeyMigration) log.Info(String.Format("The key {0} is old trial key.\nUse new trial key {1}", oldTrialKey, GetBuiltinTrialKey()));
                    //
                    // if both are empty - set built-in trial key
                    //
                    if ((isActivationKeyEmpty && isChunkKeyEmpty) || isTrialKeyMigration)
                    {
                        // The computer key is kept here, but ValidateLicense drops it once it sees
                        // the built-in trial key.
                        machineID = string.Empty; // Clear MachineID for trial builds
                        activationKey = GetBuiltinTrialKey();
                    }

                    bResult = ValidateLicense(activationKey,
                                              computerKey,
                                              machineID,
                                              ref needsActivation);
                    //
                    // If the key is valid, but it needs activation
                    // check if the software was activated with trial builds
                    if (!bResult)
                    {
                        // The retry happens on every failure, including when the key only needs
                        // activation. Only a successful retry overwrites needsActivation and
                        // switches the static version to 1, and that changes how every later
                        // computer ID is formed.
                        bool needsReactivation = false;
                        bool activated = ValidateLicense(activationKey,
                                                          computerKey,
                                                          GetStdMachineID(),
                                                          ref needsReactivation);
                        if (activated)
                        {
                            LicenseValidatorVersion = 1;
                            bResult = true;
                            needsActivation = needsReactivation;
                        }
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                    // The appended text adds placeholders {1} to {4}. A null key or ID is
                    // formatted as empty text.
                    string message = string.Format(LVLocalizableStrings.LV_Err_ValidateLicenseFailedBecauseFormat + ". ActivationKey:\"{1}\" ComputerKey:\"{2}\" ComputerID:\"{3}\" InternalTrialKey:\"{4}\" ",
                                                   ex.Message,
                                                   activationKey, computerKey, machineID,
                                                   GetBuiltinTrialKey());
                    throw new ValidateLicenseException(message, ex);
                }

                return bResult;
            }
        }

        /// <summary>
        /// This method will validate the license, this function is used at startup of the program 
        /// </summary>
        /// <returns>license status true = ok / false = not ok</returns>
        public bool ValidateLicense(string activationKey, string computerKey, ref bool needsActivation)
        {
            // Under version 2, GetLicenseLinkId first validates the key on the shared object to
            // build the ID, and only then does the main validation run.
            return ValidateLicense(activationKey, computerKey, GetLicenseLinkId(activationKey), ref needsActivation);
        }

        /// <summary>
        /// This method will validate the license, this function is used at startup of the program 
        /// </summary>
        /// <returns>license status true = ok / false = not ok</returns>
        public bool ValidateLicense(string activationKey, string computerKey, string computerID, ref bool needsActivation)
        {
            bool bResult = false;
            // A false result with needsActivation true means the key is acceptable but must be
            // activated before use.
            needsActivation = false;

            // cleanup parameters
            if (IsBuiltinTrialKey(activationKey)) computerKey = null;

            //
            // we need at least activation key
            //
            if (string.IsNullOrEmpty(activationKey)) throw new ValidateLicenseException(LVLocalizableStrings.LV_Err_LicenseKeyIsEmpty);

            //
            // check the chunk key
            // if the chunk key empty => try using activation key
            //
            string key = computerKey;
            // A computer key takes precedence, and the activation key is used only when no
            // computer key exists.
            if (String.IsNullOrEmpty(key))
            {
                key = activationKey;
                if (String.IsNullOrEmpty(key))
                {
                    return false;
                }
            }

            // A key made only of separators becomes empty here and throws instead of returning
            // false.
            key = CorrectActivationKey(key);

            if (String.IsNullOrEmpty(key))
            {
                throw new ValidateLicenseException(LVLocalizableStrings.LV_Err_LicenseKeyIsEmpty);
            }

            //
            // validate license
            //
            string errorMessage = QlmLicense.ValidateLicenseEx(key, computerID);
            // The outcome is read from the status bit flags, not from the returned text.
            int validateStatus = (int)QlmLicense.GetStatus();

            // The checks run in a fixed order. Because several flags can match at once, the first
            // matching branch decides the result. An exceeded instance count also shows a modal
            // message box. If no branch matches, the result stays false.
            if (IsKeyExceededAllowedInstances(validateStatus))
            {
                bResult = false;
                XtraMessageBox.Show("Exceeded number of allowed instances",
                    "Validate License Error");
            }
            else if (IsKeyInvalid(validateStatus))
            {
                bResult = false;
            }
            else if (IsKeyEvaluation(validateStatus))
            {
                _isEvaluation = true;
                if (IsKeyExpired(validateStatus))
                {
                    bResult = false;
                    _evaluationExpired = true;
                }
                else
                {
                    bResult = true;
                    // Remaining days are recorded only for an unexpired evaluation key.
                    _evaluationRemainingDays = QlmLicense.DaysLeft;
                }
            }
            else if (IsKeyPermanent(validateStatus))
            {
                _isEvaluation = false;
                bResult = true;
            }

            if (bResult)
            {
                // Check if the license needs activation
                if (IsKeyNeedActivation(QlmLicense))
                {
                    needsActivation = true;
                    bResult = false;
                }
                else
                {
                    // Stores the keys as given, not normalized, with the computer key set to null
                    // for the built-in trial key. A key that needs activation is never stored
                    // here.
                    StoreKeys(activationKey, computerKey);
                }
            }

            return bResult;
        }


        /// <summary>
        /// This method will activate the license
        /// </summary>
        /// <returns>the result of the activation</returns>
        public ActivateLicenseResult ActivateLicense(string activationKey)
        {
            // The computer ID follows the current validator version, and the computer name is the
            // standard machine name.
            return ActivateLicense(GetLicenseLinkId(activationKey), GetStdMachineName(), activationKey);
        }

        public ActivateLicenseResult ActivateLicense(string machineID, string machineName, string activationKey)
        {
            return doActivateLicense(machineID, machineName, activationKey);
        }

        private ActivateLicenseResult doActivateLicense(string machineID, string machineName, string activationKey)
        {
            // Normalizes the key before any server call. An empty result throws outside the try
            // block, so it is not wrapped as ActivateLicenseException.
            activationKey = CorrectActivationKey(activationKey);
            if (String.IsNullOrEmpty(activationKey)) throw new ValidateLicenseException(LVLocalizableStrings.LV_Err_LicenseKeyIsEmpty);
            ActivateLicenseResult result = null;
            try
            {
                string msg = string.Empty;
                // The server's reply text is returned in msg and then parsed into licInfo and a
                // log message.
                QlmLicense.ActivateLicense(Const.ZaltenorWebServiceUrl,
                                           activationKey, machineID, machineName, QlmVersion, QlmUserData,
                                           ref msg);

                ILicenseInfo licInfo = new LicenseInfo();
                string logMessage = string.Empty;
                bool updateOk = QlmLicense.ParseResults(msg, ref licInfo, ref logMessage);
                result = new ActivateLicenseResult(machineID, msg, logMessage, licInfo, updateOk);

                // A cache item is added only for a successful activation when a cache path is set.
                // The item records the normalized key, the computer key returned by the server,
                // and the version and product data.
                if (result.ActivateOk && !String.IsNullOrEmpty(activationCache))
                {
                    using (ActivationInfoCache aic = new ActivationInfoCache(activationCache))
                    {
                        ActivationInfoItem item = new ActivationInfoItem(machineName,
                                                                         machineID,
                                                                         activationKey,
                                                                         result.LicenseInfo.ComputerKey,
                                                                         CurrentProductVersion.Major,
                                                                         CurrentProductVersion.Minor,
                                                                         licInfo.ServerDate,
                                                                         licInfo.Email,
                                                                         licInfo.FullName,
                                                                         QlmLicense.ProductID,
                                                                         Const.ProductGUIDPersistenceKey);
                        aic.ActivationInfo.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the server call, from parsing and from writing the cache are all
                // reported as ActivateLicenseException with the original exception inside.
                string message = string.Format(LVLocalizableStrings.LV_Err_ActivateLicenseFailedBecauseFormat, ex.Message);
                throw new ActivateLicenseException(message, ex);
            }

            return result;
        }


        /// <summary>
        /// This method will delete the registry entry for the license keys
        /// </summary>
        public bool DeleteKeys()
        {
            return doDeleteKeys();
        }

        private bool doDeleteKeys()
        {
            // Always returns true when no exception occurs; exceptions from QlmLicense propagate
            // unchanged.
            QlmLicense.DeleteKeys();
            return true;
        }

        /// <summary>
        /// This method will release all registered licenses on all computers
        /// </summary>
        public bool ReleaseAllLicenses()
        {
            {
                string m = string.Empty;
                // Convenience overload that discards the report text.
                return ReleaseAllLicenses(out m);
            }
        }

        /// <summary>
        /// This method will release all registered licenses on all computers
        /// </summary>
        public bool ReleaseAllLicenses(out string msg)
        {
            return doReleaseAllLicenses(out msg);
        }

        /// <summary>
        /// Builds a report line by line in sb. Each item's failure is caught and recorded, so one
        /// bad item does not stop the others. The cache path checks run afterwards, so a missing or
        /// unset cache throws before any release and before the validator version is reset.
        /// </summary>
        private bool doReleaseAllLicenses(out string msg)
        {
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            /*
             * If the activation cache file is available it will check for all activations made on the system for this product
             * and attempt to release all of them. If the activation cache is not found it will only release the activations from the current system and user.
             */
            if (!String.IsNullOrEmpty(activationCache) && File.Exists(activationCache))
            {
                using (ActivationInfoCache aic = new ActivationInfoCache(activationCache))
                {
                    // Removal is deferred to a second loop because removing items from the
                    // collection during the foreach would break its enumeration.
                    List<ActivationInfoItem> successfulReleases = new List<ActivationInfoItem>();
                    foreach (ActivationInfoItem item in aic.ActivationInfo.Items)
                    {
                        sb.AppendLine(String.Format(LVLocalizableStrings.LV_Info_ReleaseLicenseForFormat, item.ComputerID));
                        string relMsg = string.Empty;
                        try
                        {
                            // Success here means only that no exception was thrown. An item with
                            // an empty or built-in trial key returns false without throwing, so it
                            // is counted as released and removed from the cache.
                            doReleaseLicense(item, out relMsg);
                            sb.AppendLine(relMsg);
                            successfulReleases.Add(item);
                        }
                        catch (Exception ex)
                        {
                            sb.AppendLine(String.Format(LVLocalizableStrings.LV_Err_FailedFormat, ex.Message));
                            sb.AppendLine(ex.ToString());
                            sb.AppendLine(relMsg);
                        }
                        sb.AppendLine(" ");
                    }
                    foreach (ActivationInfoItem item in successfulReleases)
                    {
                        sb.AppendLine(String.Format(LVLocalizableStrings.LV_Info_RemoveActivationInfoFromCache, item.ComputerID));
                        aic.ActivationInfo.Items.Remove(item);
                    }
                    msg = sb.ToString();
                }
            }
            if (String.IsNullOrEmpty(activationCache))
            {
                msg = LVLocalizableStrings.LV_Err_ActivationCacheIsNotSpecified;
                throw new ReleaseLicenseException(msg);
            }
            if (!File.Exists(activationCache))
            {
                msg = String.Format(LVLocalizableStrings.LV_Err_ActivationCacheWasNotFound, activationCache);
                throw new ReleaseLicenseException(msg);
            }

            // Runs only after the cache was processed, because the checks above throw first.
            ResetValidatorVersion();

            return true;
        }


        /// <summary>
        /// This method will release this computer's license
        /// </summary>
        public bool ReleaseLicense(string activationKey, out string releaseLicenseStatus)
        {
            return doReleaseLicense(activationKey, out releaseLicenseStatus);
        }
        /// <summary>
        /// Releases the cache entry that matches the key and this computer's standard name, taking
        /// the first match only. Unless that entry used the current computer ID, it also releases
        /// under the current ID. Success of either release counts as success, and on success the
        /// stored keys are replaced by the built-in trial key.
        /// </summary>
        private bool doReleaseLicense(string activationKey, out string releaseLicenseStatus)
        {
            // Computed with the current validator version before anything below resets it.
            String machineId = GetLicenseLinkId(activationKey);

            releaseLicenseStatus = string.Empty;
            bool bResult = false;
            bool bCache = false;

            bool bMch = false;

            string msgCache = string.Empty;
            string msgMch = string.Empty;

            bool terminaLaceBuild = false;

            if (!String.IsNullOrEmpty(activationCache))
            {
                using (ActivationInfoCache aic = new ActivationInfoCache(activationCache))
                {
                    foreach (ActivationInfoItem item in aic.ActivationInfo.Items)
                    {
                        // Cached keys were stored after CorrectActivationKey, so this exact match
                        // finds them only when the caller passes the same normalized form.
                        if ((item.ActivationKey == activationKey) && (item.ComputerName == GetStdMachineName()))
                        {
                            try
                            {
                                // True when the cached entry already used the current computer ID,
                                // so the second release below is skipped to avoid releasing the
                                // same ID twice.
                                terminaLaceBuild = string.Equals(item.ComputerID, machineId, StringComparison.Ordinal);
                                bCache = doReleaseLicense(item, out msgCache);
                            }
                            catch (Exception ex)
                            {
                                string msg = ex.GetType().ToString() + " " + ex.Message;
                                if (String.IsNullOrEmpty(msgCache)) msgCache = msg;
                                else msgCache = msgCache + Environment.NewLine + msg;
                                bCache = false;
                            }
                            // Removing during the foreach is acceptable only because the loop
                            // breaks on the next line.
                            if (bCache) aic.ActivationInfo.Items.Remove(item);
                            break;
                        }
                    }
                }
            }

            // Always release std computer ID
            if (!terminaLaceBuild)
            {
                try
                {
                    // A temporary item that is never added to the cache, built only to release the
                    // current computer ID.
                    ActivationInfoItem item = new ActivationInfoItem(activationKey, string.Empty, machineId, GetStdMachineName());
                    bMch = doReleaseLicense(item, out msgMch);
                }
                catch (Exception ex)
                {
                    string msg = ex.GetType().ToString() + " " + ex.Message;
                    if (String.IsNullOrEmpty(msgMch)) msgMch = msg;
                    else msgMch = msgMch + Environment.NewLine + msg;
                    bMch = false;
                }
            }
            // For example, if the cache release throws but the standard release succeeds, the
            // result is true, and the status holds the cache error, a newline, and then the
            // standard release summary.
            bResult = bMch || bCache;
            if (!(String.IsNullOrEmpty(msgMch) && String.IsNullOrEmpty(msgCache)))
            {
                if (!String.IsNullOrEmpty(msgCache)) releaseLicenseStatus = msgCache;
                if (!String.IsNullOrEmpty(msgMch))
                {
                    if (!String.IsNullOrEmpty(releaseLicenseStatus)) releaseLicenseStatus = releaseLicenseStatus + Environment.NewLine;
                    releaseLicenseStatus = releaseLicenseStatus + msgMch;
                }
            }

            if (bResult)
            {
                // We need to reset the license just to update the Validator Version if the License Link ID was changed
                ResetValidatorVersion();
                // Replaces the stored keys with the built-in trial key and no computer key.
                StoreKeys(GetBuiltinTrialKey(), null); // Needs to be _after_ ResetValidatorVersion();
            }

            return bResult;
        }
        /// <summary>
        /// Returns false without contacting the server for an empty key or the built-in trial key.
        /// Otherwise it returns true or throws, and it never returns false after a server call.
        /// </summary>
        private bool doReleaseLicense(ActivationInfoItem activationInfo, out string msg)
        {
            msg = string.Empty;
            
            ILicenseInfo licInfo = null;

            string activationKey = activationInfo.ActivationKey;
            string computerID = activationInfo.ComputerID;

            if (string.IsNullOrEmpty(activationKey))
            {
                msg = LVLocalizableStrings.LV_Err_ActivationKeyDoesNotExist;
                return false;
            }

            if (IsBuiltinTrialKey(activationKey))
            {
                msg = LVLocalizableStrings.LV_Err_ActivationKeyIsTrialKey;
                return false;
            }

            // A readable summary of the item, followed later by the parsed server log text.
            msg = "ActivationKey: " + activationKey + Environment.NewLine;
            msg = msg + "ComputerKey: " + activationInfo.ComputerKey + Environment.NewLine;
            msg = msg + "ComputerName: " + activationInfo.ComputerName + Environment.NewLine;
            msg = msg + "ComputerID: " + computerID + Environment.NewLine;
            msg = msg + "UserEmail: " + activationInfo.UserEmail + Environment.NewLine;
            msg = msg + "UserFullName: " + activationInfo.UserFullName + Environment.NewLine;

            string logMessage = string.Empty;
            try
            {
                string qlmMessage = string.Empty;
                QlmLicense.ReleaseLicense(QlmLicense.DefaultWebServiceUrl,
                                          activationKey,
                                          computerID,
                                          ref qlmMessage);
                licInfo = new LicenseInfo();
                // licInfo is passed by ref, so the null check below guards against ParseResults
                // replacing it with null.
                QlmLicense.ParseResults(qlmMessage, ref licInfo, ref logMessage);
                msg = msg + logMessage;


            }
            catch (Exception ex)
            {
                throw new ReleaseLicenseException(String.Format(LVLocalizableStrings.LV_Err_FailToReleaseLicenseForFormat01, computerID, ex.Message), ex);
            }

            
            if (licInfo == null) throw new ReleaseLicenseException(String.Format(LVLocalizableStrings.LV_Err_FailToReleaseLicenseForFormat02, computerID));

            // Counts as released when the status is OK, or when the server's error text says the
            // key is active on another computer or was not found on the server. These are
            // case-sensitive substring matches on the server's English text.
            if ((licInfo.Status == ReturnStatus.RS_OK)
                || ((licInfo.Status != ReturnStatus.RS_OK) && (licInfo.ErrorMessage.Contains("but the license was activated on computer"))) // Try to release even if another machine has activated this key
                || (licInfo.ErrorMessage.Contains("was not found on the license server"))) // Key not tracking, remove from cache as it wasn't sent to our server
            {
                return true;
            }

            // Any other status throws. The parsed log message is used when present, and the
            // generic text otherwise.
            if (string.IsNullOrEmpty(logMessage))
            {
                throw new ReleaseLicenseException(LVLocalizableStrings.LV_Err_FailToReleaseLicense);
            }
            else
            {
                throw new ReleaseLicenseException(logMessage);
            }
        }

        /// <summary>
        /// This method will check for updates in a web server farm
        /// </summary>
        public Updates CheckForUpdates()
        {
            return doCheckForUpdates();
        }

        private Updates doCheckForUpdates()
        {
            Updates updates = null;
            try
            {
                string message = string.Empty;
                string updateMessage = string.Empty;
                string errMessage = string.Empty;
                string s2 = QlmLicense.GetLatestVersion(QlmLicense.DefaultWebServiceUrl, Const.ProductID,
                                                        CurrentProductVersion.Major, CurrentProductVersion.Minor,
                                                        ref message, ref updateMessage, ref errMessage);

                Version current = CurrentProductVersion;
                Version latest = null;
                if (s2.Length > 0)
                {
                    // A malformed version string throws FormatException, which the catch below
                    // wraps in UpdatesCheckException.
                    latest = new Version(s2);
                }
                else
                {
                    latest = current;
                }

                updates = new Updates(current, latest, message, updateMessage);
            }
            catch (Exception ex)
            {
                string message = string.Format(LVLocalizableStrings.LV_Err_CheckForUpdatesFailed, ex.Message);
                throw new UpdatesCheckException(message, ex);
            }

            return updates;
        }

        public Version CurrentProductVersion
        {
            get
            {
                // Computed once per instance and then cached.
                if (m_CurrentProductVersion == null)
                {
                    try
                    {
                        //EXE with full path name
                        Assembly ass = Assembly.GetEntryAssembly();
                        string moduleName = ass.Location;
                        Version v = GetProductVersion(Path.GetFileName(moduleName));

                        m_CurrentProductVersion = new Version(Const.QlmProductVersionMajor, 
                                                              Const.QlmProductVersionMinor, 
                                                              v.Build, v.Revision);
                    }
                    catch
                    {
                        // Used when the entry assembly or its version cannot be read. It keeps
                        // only the Const major and minor numbers, with no build or revision.
                        m_CurrentProductVersion = new Version(Const.QlmProductVersionMajor, Const.QlmProductVersionMinor);
                    }
                }
                return m_CurrentProductVersion;
            }
        }

        /// <summary>
        /// This method stores the passed in Keys in a secured manner 
        /// </summary>
        /// <param name="activationKey"></param>
        /// <param name="computerKey"></param>
        internal void StoreKeys(string activationKey, string computerKey)
        {
            // Keys go to the registry, as set by the QlmLicense getter, using the all-users scope
            // set by the public constructors.
            QlmLicense.StoreKeys(activationKey, computerKey);
        }

        internal void LoadKeys(ref string activationKey, ref string computerKey)
        {
            // Reads the keys back from the same registry location that StoreKeys writes.
            QlmLicense.ReadKeys(ref activationKey, ref computerKey);
        }

        public DataSet GetCustomerEmails()
        {
            // Queries the default license web service directly and returns its data set unchanged.
            return QlmLicense.GetCustomerEmails(QlmLicense.DefaultWebServiceUrl);
        }

        public static bool IsKeyInvalid(int validateStatus)
        {
            // True when the status matches any of the five invalid flags, tested with IsTrue's
            // subset rule.
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyInvalid) ||
                   IsTrue(validateStatus, (int)ELicenseStatus.EKeyProductInvalid) ||
                   IsTrue(validateStatus, (int)ELicenseStatus.EKeyVersionInvalid) ||
                   IsTrue(validateStatus, (int)ELicenseStatus.EKeyMachineInvalid) ||
                   IsTrue(validateStatus, (int)ELicenseStatus.EKeyTampered);
        }
        public static bool IsKeyEvaluation(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyDemo);
        }
        public static bool IsKeyVersionInvalid(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyVersionInvalid);
        }
        public static bool IsKeyMachineInvalid(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyMachineInvalid);
        }
        public static bool IsKeyExpired(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyExpired);
        }
        public static bool IsKeyPermanent(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyPermanent);
        }
        public static bool IsKeyNeedActivation(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyNeedsActivation);
        }
        public static bool IsKeyExceededAllowedInstances(int validateStatus)
        {
            return IsTrue(validateStatus, (int)ELicenseStatus.EKeyExceededAllowedInstances);
        }
        /// <summary>
        /// Reads the license type left on the shared object by its last validation.
        /// </summary>
        public static bool IsKeyNeedActivation(QlmLicenseLib.QlmLicense license)
        {
            return (license.LicenseType == ELicenseType.Activation);
        }
        public bool IsEvaluation
        {
            get
            {
                // Set only by the evaluation and permanent branches of ValidateLicense, and
                // otherwise keeps its previous value.
                return _isEvaluation;
            }
        }

        public bool EvaluationExpired
        {
            get
            {
                return _evaluationExpired;
            }
        }

        public int EvaluationRemainingDays
        {
            get
            {
                return _evaluationRemainingDays;
            }
        }

        public string ValidateLicenseStatusMessage
        {
            get
            {
                return _validateLicenseStatusMessage;
            }
        }

        public int ValidateLicenseStatus
        {
            get
            {
                return _validateLicenseStatus;
            }
        }


        #endregion Public method

        #region private methods
        /// <summary>
        /// Internal access the the singleton QlmLicense object
        /// </summary>
        internal static QlmLicenseLib.QlmLicense QlmLicense
        {
            get
            {
                // Created on first access only, after which later changes reach it only through
                // the constructor and the QlmLogFile setter. The log file is applied only if a
                // path has already been set.
                if (license == null)
                {
                    license = new QlmLicenseLib.QlmLicense();

                    if (!String.IsNullOrEmpty(LicenseValidator.QlmLogFile)) license.LogFile = LicenseValidator.QlmLogFile;

                    // Add CommunicationEncryptionKeys
                    license.CommunicationEncryptionKey = Const.CommunicationEncryptionKey;
                    license.DefaultWebServiceUrl = Const.ZaltenorWebServiceUrl;
                    license.StoreKeysLocation = QlmLicenseLib.EStoreKeysTo.eStoreKeysToRegistry;
                }
                return license;
            }
        }

        public static bool IsTrue(int nVal1, int nVal2)
        {
            return doIsTrue(nVal1, nVal2);
        }

        private static bool doIsTrue(int nVal1, int nVal2)
        {
            // True when the set bits of either value are contained in the other. For example,
            // status 6 (binary 110) with flag 2 gives 6 & 2 = 2, which equals the flag, so the
            // result is true. With flag 8, 6 & 8 = 0, which equals neither value, so the result is
            // false.
            if (((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2))
            {
                return true;
            }
            return false;
        }

        internal
        static string GetLicenseLinkId(string activationKey)
        {
            bool isTerminalServer = false;
            // Overload that discards the terminal server flag.
            return GetLicenseLinkId(activationKey, ref isTerminalServer);
        }

        internal
        static string GetLicenseLinkId(string activationKey, ref bool isTerminalServer)
        {
            // Version 2 validates the key on the shared object and tests feature set 1, feature 1.
            // Any exception is swallowed and treated as the feature being off. With the feature
            // on, the result is the machine name and the flag is true; otherwise it is the user
            // name. This changes the shared object's validation state before the caller validates.
            if (LicenseValidatorVersion == 2)
            {
                bool isFeatureEnabled = false;
                try
                {
                    string msg = QlmLicense.ValidateLicense(activationKey);
                    int validateStatus = (int)QlmLicense.GetStatus();
                    isFeatureEnabled = QlmLicense.IsFeatureEnabledEx(1, 1);
                }
                catch 
                { 
                }
                isTerminalServer = isFeatureEnabled;
                return isFeatureEnabled ? GetMachineName() : GetUserName();
            }
            else
            {
                // isTerminalServer is not assigned in this branch, so the caller's value is kept.
                return GetStdMachineID();
            }
        }

        internal
        static string GenerateQLMLogFilePath(string logsDir)
        {
            return QLMLogFilePath.Generate(logsDir);
        }

        internal
        static Version GetProductVersion(string moduleName)
        {
            return SystemInfoHelper.GetProductVersion(moduleName);
        }

        /// <summary>
        /// Supplies the computer name sent at activation and the name matched against cache items
        /// at release.
        /// </summary>
        internal
        static string GetStdMachineName()
        {
            return SystemInfoHelper.GetStdMachineName();
        }

        /// <summary>
        /// Used for non-version-2 link IDs and for the startup retry that switches the validator
        /// version to 1.
        /// </summary>
        internal
        static string GetStdMachineID()
        {
            return SystemInfoHelper.GetStdMachineID();
        }

        /// <summary>
        /// The version-2 link ID when the terminal server feature is off.
        /// </summary>
        internal
        static string GetUserName()
        {
            return SystemInfoHelper.GetUserName();
        }

        internal
        static string GetUserSID()
        {
            return SystemInfoHelper.GetUserSID();
        }

        /// <summary>
        /// The version-2 link ID when the terminal server feature is on.
        /// </summary>
        internal
        static string GetMachineName()
        {
            return SystemInfoHelper.GetMachineName();
        }

        internal
        static string GetUserDomainName()
        {
            return SystemInfoHelper.GetUserDomainName();
        }

        internal
        static string GetOSVersion()
        {
            return SystemInfoHelper.GetOSVersion();
        }

        internal
        static string GetProcessorIdentifier()
        {
            return SystemInfoHelper.GetProcessorIdentifier();
        }

        // Log Helpers

        public static string LogValidateKeyStatus(String keyType, String key, int nStatus, String errorMsg)
        {
            return doLogValidateKeyStatus(keyType, key, nStatus, errorMsg);
        }

        /// <summary>
        /// Produces the key type, the key and " validation status: ", followed by the name of each
        /// matching flag, then "\n" and errorMsg. For example, a status with the demo and expired
        /// flags gives "EKeyDemo | EKeyExpired ".
        /// </summary>
        private static string doLogValidateKeyStatus(String keyType, String key, int nStatus, String errorMsg)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(keyType);

            sb.Append(" ");

            sb.Append(key);

            sb.Append(" validation status: ");

            // Ensures the "| " separator is written only between flag names, never before the
            // first one.
            bool bAppended = false;

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyPermanent))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyPermanent ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyDemo))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyDemo ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyInvalid))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyInvalid ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyProductInvalid))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyProductInvalid ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyVersionInvalid))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyVersionInvalid ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyExpired))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyExpired ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyTampered))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyTampered ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyMachineInvalid))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyMachineInvalid ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyNeedsActivation))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyNeedsActivation ");
                bAppended = true;
            }

            if (IsTrue(nStatus, (int)ELicenseStatus.EKeyExceededAllowedInstances))
            {
                if (bAppended) sb.Append("| ");
                sb.Append("EKeyExceededAllowedInstances ");
                bAppended = true;
            }

            sb.Append("\n");
            // AppendLine ends the text with Environment.NewLine after the "\n" that comes before
            // the message.
            sb.AppendLine(errorMsg);

            return sb.ToString();
        }
        #endregion private methods

        
    }
    #endregion LicenseValidator class
}
