// Stand-in for the QlmLicenseLib licence library and its licence server. No licence server can be reached, so it
// always refuses: no key validates (the status is EKeyInvalid), activation and release get the server's refusal,
// no newer version is offered and no feature is enabled. The keys given to StoreKeys are really kept in the
// registry (HKCU), read back by ReadKeys and removed by DeleteKeys.
using System;
using System.Data;
using Microsoft.Win32;

namespace QlmLicenseLib
{
    [Flags]
    public enum ELicenseStatus
    {
        EKeyNotFound = 0,
        EKeyNotSet = 1,
        EKeyPermanent = 2,
        EKeyDemo = 4,
        EKeyInvalid = 8,
        EKeyProductInvalid = 16,
        EKeyVersionInvalid = 32,
        EKeyExpired = 64,
        EKeyTampered = 128,
        EKeyMachineInvalid = 256,
        EKeyNeedsActivation = 512,
        EKeyExceededAllowedInstances = 1024
    }

    public enum ELicenseType { Activation, Evaluation, Generic }

    public enum EStoreKeysOptions { eStoreKeysAllUsers, eStoreKeysPerUser }

    public enum EStoreKeysTo { eStoreKeysToRegistry, eStoreKeysToFile }

    public enum ReturnStatus { RS_OK, RS_ERROR }

    public interface ILicenseInfo
    {
        string ComputerKey { get; }
        DateTime ServerDate { get; }
        string Email { get; }
        string FullName { get; }
        ReturnStatus Status { get; }
        string ErrorMessage { get; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public LicenseInfo()
        {
            ComputerKey = string.Empty;
            Email = string.Empty;
            FullName = string.Empty;
            ErrorMessage = string.Empty;
            ServerDate = DateTime.MinValue;
            Status = ReturnStatus.RS_ERROR;
        }

        public string ComputerKey { get; set; }
        public DateTime ServerDate { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public ReturnStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class QlmLicense
    {
        private const string InvalidKeyMessage = "The license key is invalid.";
        private const string RefusalMessage = "The license server is not available; the request was refused.";
        private const string ServerResponse = "<?xml version='1.0' encoding='UTF-8'?><QuickLicenseManager><error>" + RefusalMessage + "</error></QuickLicenseManager>";

        private int _productID;
        private string _persistenceKey = string.Empty;
        private ELicenseStatus _status = ELicenseStatus.EKeyInvalid;

        public string PublicKey { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public string DefaultWebServiceUrl { get; set; }
        public string ProxyDomain { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public bool UseProxyServer { get; set; }
        public bool LimitTerminalServerInstances { get; set; }
        public string LogFile { get; set; }
        public string CommunicationEncryptionKey { get; set; }

        public int ProductID { get { return _productID; } }
        /// <summary>
        /// The stub always returns 0 here, unlike the library, which reports the days left on the
        /// key.
        /// </summary>
        public int DaysLeft { get { return 0; } }
        /// <summary>
        /// The stub always returns Activation, whatever the key is, unlike the library, which
        /// reports the type of the key.
        /// </summary>
        public ELicenseType LicenseType { get { return ELicenseType.Activation; } }

        public bool DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string encryptionKey, string persistenceKey)
        {
            _productID = productID;
            _persistenceKey = persistenceKey ?? string.Empty;
            return true;
        }

        public string ValidateLicense(string licenseKey)
        {
            _status = ELicenseStatus.EKeyInvalid;
            return InvalidKeyMessage;
        }

        public string ValidateLicenseEx(string licenseKey, string computerID)
        {
            return ValidateLicense(licenseKey);
        }

        public int GetStatus()
        {
            return (int)_status;
        }

        public bool IsFeatureEnabledEx(int featureSet, int feature)
        {
            return false;
        }

        public void ActivateLicense(string webServiceUrl, string activationKey, string computerID, string computerName, string qlmVersion, string userData1, ref string response)
        {
            response = ServerResponse;
        }

        public void ReleaseLicense(string webServiceUrl, string activationKey, string computerID, ref string response)
        {
            response = ServerResponse;
        }

        public string GetLatestVersion(string webServiceUrl, int productID, int majorVersion, int minorVersion, ref string downloadUrl, ref string notes, ref string response)
        {
            downloadUrl = string.Empty;
            notes = string.Empty;
            response = ServerResponse;
            return string.Empty;
        }

        public DataSet GetCustomerEmails(string webServiceUrl)
        {
            // An empty DataSet is returned without any request, unlike the library, which asks the
            // server for the emails.
            return new DataSet();
        }

        /// <summary>Reads the server's answer: the error it carries, or the absence of any success.</summary>
        public bool ParseResults(string results, ref ILicenseInfo licenseInfo, ref string message)
        {
            string error = RefusalMessage;
            if (!string.IsNullOrEmpty(results))
            {
                int start = results.IndexOf("<error>", StringComparison.Ordinal);
                int end = results.IndexOf("</error>", StringComparison.Ordinal);
                if (start >= 0 && end > start)
                    error = results.Substring(start + 7, end - start - 7);
            }
            LicenseInfo info = new LicenseInfo();
            info.ErrorMessage = error;
            licenseInfo = info;
            message = error;
            return false;
        }

        private string _KeysPath
        {
            get { return @"Software\QlmLicenseLib\" + _persistenceKey; }
        }

        public void StoreKeys(string activationKey, string computerKey)
        {
            // The keys always go to the current user's registry, whatever StoreKeysOptions and
            // StoreKeysLocation say, unlike the library, which can store them for all users or in
            // a file.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_KeysPath))
            {
                key.SetValue("ActivationKey", activationKey ?? string.Empty);
                key.SetValue("ComputerKey", computerKey ?? string.Empty);
            }
        }

        /// <summary>Leaves both arguments as they are when nothing is stored.</summary>
        public void ReadKeys(ref string activationKey, ref string computerKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_KeysPath))
            {
                if (key == null)
                    return;
                activationKey = key.GetValue("ActivationKey", activationKey) as string;
                computerKey = key.GetValue("ComputerKey", computerKey) as string;
            }
        }

        public void DeleteKeys()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_KeysPath, false);
        }
    }
}
