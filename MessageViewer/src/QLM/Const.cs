/*
 * Fixed licensing settings are held here as private constants, each exposed through a read-only
 * static property. They cover product identity, the encryption keys, the public key, the license
 * web service address and the version numbers. LicenseValidator reads them to define the product,
 * to configure the shared QlmLicense object, to activate keys and to check for updates.
 */
using System.Runtime.InteropServices;
using System.Reflection;

namespace QLM
{
    [ComVisible(false)]
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    internal static class Const
    {
        /// <summary>
        /// Used in place of an activation key when none is stored or an old trial key is found, and
        /// stored again after a license is released.
        /// </summary>
        private const string _BuiltinTrialKey = "<BUILTIN_TRIAL_KEY>";
        public static string BuiltinTrialKey { get { return _BuiltinTrialKey; } }

        /// <summary>
        /// Any stored activation or computer key that equals an entry here is treated as an old
        /// trial key at startup and replaced by BuiltinTrialKey.
        /// </summary>
        private static string[] _OldTrialKeys = new string[0];
        public static string[] OldTrialKeys { get { return _OldTrialKeys; } }


        private const string _ZaltenorWebServiceUrl = "https://license.example/qlmwebservice/qlmservice.asmx";
        public static string ZaltenorWebServiceUrl { get { return _ZaltenorWebServiceUrl; } }

        private const string _CommunicationEncryptionKey = "<COMMUNICATION_ENCRYPTION_KEY>";
        public static string CommunicationEncryptionKey { get { return _CommunicationEncryptionKey; } }

        private const string _ProductName = "MessageViewer Lite";
        /// <summary>
        /// Passed to DefineProduct and GetLatestVersion to identify the product on the license
        /// server.
        /// </summary>
        private const int _ProductID = 5;
        public static int ProductID { get { return _ProductID; } }
        public static string ProductName { get { return _ProductName; } }

        private const string _ProductEncryptionKey = "<PRODUCT_ENCRYPTION_KEY>";
        public static string ProductEncryptionKey { get { return _ProductEncryptionKey; } }

        private const string _PublicKey = "<PUBLIC_KEY>";
        public static string PublicKey { get { return _PublicKey; } }

        /// <summary>
        /// Used by DefineProduct and also saved with every activation cache item.
        /// </summary>
        private const string _ProductGUIDPersistenceKey = "<PRODUCT_GUID_PERSISTENCE_KEY>";
        public static string ProductGUIDPersistenceKey { get { return _ProductGUIDPersistenceKey; } }

        /// <summary>
        /// Together with the minor number below, this replaces the entry assembly's own major and
        /// minor numbers in CurrentProductVersion.
        /// </summary>
        private const int _QlmProductVersionMajor = 4;
        public static int QlmProductVersionMajor { get { return _QlmProductVersionMajor; } }

        private const int _QlmProductVersionMinor = 0;
        public static int QlmProductVersionMinor { get { return _QlmProductVersionMinor; } }
    };
}
