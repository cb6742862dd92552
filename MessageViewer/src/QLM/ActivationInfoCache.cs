/*
 * Defines the activation record stored per computer, a list wrapper that round-trips to an XML
 * string with XmlSerializer, and a cache object bound to one file path. ActivationInfoCache calls
 * load in its constructor only when the file exists, and calls save only on an explicit Dispose.
 * In between it hands out a lazily created ActivationInfo. setCacheFilePermissions rewrites the
 * file's access control list with allow rules for a fixed set of built-in and domain groups.
 */
namespace QLM
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    using MessageViewer.Helpers;
    using QlmLicenseLib;

    /// <summary>
    /// Each public field is written as a child element under the name in its XmlElement attribute.
    /// The Item root name applies only when an item is serialized on its own.
    /// </summary>
    [ComVisible(false)]
    [XmlRoot("Item")]
    public class ActivationInfoItem
    {
        #region Serializable Data Members
        [XmlElement("ComputerName")]
        public string ComputerName;
        [XmlElement("ComputerID")]
        public string ComputerID;
        [XmlElement("ActivationKey")]
        public string ActivationKey;
        [XmlElement("ComputerKey")]
        public string ComputerKey;
        [XmlElement("ProductVersionMajor")]
        public Int32 ProductVersionMajor;
        [XmlElement("ProductVersionMinor")]
        public Int32 ProductVersionMinor;
        [XmlElement("ActivationDate")]
        public DateTime ActivationDate;
        [XmlElement("UserEmail")]
        public string UserEmail;
        [XmlElement("UserFullName")]
        public string UserFullName;
        [XmlElement("ProductID")]
        public int ProductID;
        [XmlElement("ProductGUIDPersistenceKey")]
        public string ProductGUIDPersistenceKey;
        #endregion

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It sets empty strings, zeros, and
        /// ActivationDate to the local time of construction. On deserialization, elements present
        /// in the XML overwrite these, so a record lacking ActivationDate gets the load time.
        /// </summary>
        public ActivationInfoItem() { _Init(string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, DateTime.Now, string.Empty, string.Empty, 0, string.Empty); }
        /// <summary>
        /// The parameters come in a different order from the fields. new ActivationInfoItem("K",
        /// "CK", "ID", "PC") gives ActivationKey K, ComputerKey CK, ComputerID ID and ComputerName
        /// PC, and every other field takes the parameterless defaults.
        /// </summary>
        public ActivationInfoItem(string ActivationKey, string ComputerKey, string ComputerID, string ComputerName) { _Init(ComputerName, ComputerID, ActivationKey, ComputerKey, 0, 0, DateTime.Now, string.Empty, string.Empty, 0, string.Empty); }
        public ActivationInfoItem(
            string ComputerName,
            string ComputerID, 
            string ActivationKey, 
            string ComputerKey,
            int ProductVersionMajor,
            int ProductVersionMinor,
            DateTime ActivationDate,
            string UserEmail, 
            string UserFullName,
            int ProductID,
            string ProductGUIDPersistenceKey)
        { _Init(ComputerName, ComputerID, ActivationKey, ComputerKey, ProductVersionMajor, ProductVersionMinor, ActivationDate, UserEmail, UserFullName, ProductID, ProductGUIDPersistenceKey); }
        
        /// <summary>
        /// Shared by all three constructors. The parameters reuse the field names, so each
        /// assignment needs this. to reach the field.
        /// </summary>
        private void _Init(
            string ComputerName,
            string ComputerID,
            string ActivationKey,
            string ComputerKey,
            int ProductVersionMajor,
            int ProductVersionMinor,
            DateTime ActivationDate,
            string UserEmail,
            string UserFullName,
            int ProductID,
            string ProductGUIDPersistenceKey)
        {
            this.ComputerName = ComputerName;
            this.ComputerID = ComputerID;
            this.ActivationKey = ActivationKey;
            this.ComputerKey = ComputerKey;
            this.ProductVersionMajor = ProductVersionMajor;
            this.ProductVersionMinor = ProductVersionMinor;
            this.ActivationDate = ActivationDate;
            this.UserEmail = UserEmail;
            this.UserFullName = UserFullName;
            this.ProductID = ProductID;
            this.ProductGUIDPersistenceKey = ProductGUIDPersistenceKey;
        }
    }

    [ComVisible(false)]
    public class ActivationInfo
    {
        #region Serializable Data Members
        /// <summary>
        /// Public because XmlSerializer only handles public members. With XmlElement on a list,
        /// each item is written as its own sibling Items element, with no wrapping element around
        /// them.
        /// </summary>
        [XmlElement("Items")]
        public List<ActivationInfoItem> m_Items = null;
        #endregion

        #region Constructors/Destructors
        public ActivationInfo()
        {
        }
        #endregion

        #region Properties
        public IList<ActivationInfoItem> Items
        {
            // Never returns null. A null field is replaced by a new empty list on first access,
            // and that same list is returned afterwards, so callers add to it directly.
            get 
            {
                if (m_Items == null) m_Items = new List<ActivationInfoItem>();
                return m_Items; 
            }
        }
        #endregion

        #region Public Methods
        public string SaveToXmlString()
        {
            return SaveToXmlString(this);
        }

        public static string SaveToXmlString(ActivationInfo info)
        {
            return _SaveToXmlString(info);
        }

        public static ActivationInfo LoadFromXmlString(string xml)
        {
            return _LoadFromXmlString(xml);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Passing an empty prefix and namespace keeps XmlSerializer from adding its default xsi
        /// and xsd namespace declarations to the root. The writer must be disposed before reading
        /// the StringBuilder, because it may still hold buffered output until then.
        /// </summary>
        private static string _SaveToXmlString(ActivationInfo info)
        {
            XmlWriterSettings settings = new XmlWriterSettings();

            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;

            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, settings))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ActivationInfo));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                xmlSerializer.Serialize(writer, info, ns);
            }
            
            return xml.ToString();
        }

        /// <summary>
        /// Expects a root element named ActivationInfo, the default taken from the class name. A
        /// null string makes the StringReader constructor throw. Malformed XML or an unexpected
        /// root makes Deserialize throw InvalidOperationException. Neither is caught here.
        /// </summary>
        private static ActivationInfo _LoadFromXmlString(string xml)
        {
            ActivationInfo info = null;

            using (StringReader reader = new StringReader(xml))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ActivationInfo));
                info = (ActivationInfo)xmlSerializer.Deserialize(reader);
            }

            return info;
        }
        #endregion
    }
    /// <summary>
    /// Owns one cache file path and the ActivationInfo tied to it. Wrap it in using so Dispose runs
    /// and save is called.
    /// </summary>
    [ComVisible(false)]
    internal class ActivationInfoCache : IDisposable
    {
        #region Static Constants
        private const string EncryptPassword = "<encryption-password>";
        private const string EncryptFileHeader = "";
        #endregion

        public ActivationInfo ActivationInfo
        {
            get 
            {
                if (m_ActivationInfo == null) m_ActivationInfo = new ActivationInfo();
                return m_ActivationInfo; 
            }
        }

        #region Data Members
        private bool m_Disposed = false;
        private string m_CacheFile = null;
        private ActivationInfo m_ActivationInfo = null;
        #endregion

        /// <summary>
        /// load is skipped when the file is absent, leaving the info to be created empty on first
        /// access.
        /// </summary>
        public ActivationInfoCache(string cacheFile)
        {
            m_CacheFile = cacheFile;
            if (File.Exists(cacheFile)) load();
        }

        /// <summary>
        /// Passes false so save is not run from the finalizer, where objects it relies on may
        /// already be finalized.
        /// </summary>
        ~ActivationInfoCache()
        {
            doDispose(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            doDispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_Disposed makes repeated calls a no-op, so save runs at most once.
        /// </summary>
        private void doDispose(bool disposing)
        {
            if (m_Disposed) return;
            if (disposing) save();
            m_Disposed = true;
        }
        #endregion

        private void load()
        {
        }

        private void save()
        {
        }

        private bool isTargetFileActivationInfoData()
        {
            using (Log log = new Log("ActivationInfoCache.isTargetFileActivationInfoData()"))
            {
                bool ret = false;

                return ret;
            }
        }

        /// <summary>
        /// Reads the file's current ACL, adds allow rules and writes it back once at the end.
        /// AddAccessRule merges each rule into any existing rule for the same account. Built-in
        /// Users, Power Users, Administrators, Local System and Local Service get full control;
        /// Guests get read and execute only.
        /// </summary>
        private void setCacheFilePermissions()
        {
            using (Log log = new Log("ActivationInfoCache.setCacheFilePermissions()"))
            {
                FileInfo fi = new FileInfo(m_CacheFile);
                // A file that does not exist yet has no ACL to change, so the method returns
                // without touching anything.
                if (! fi.Exists) return;

                FileSecurity fileSecurity = fi.GetAccessControl();
                FileSystemAccessRule rule = null;
                
                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), 
                    FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                rule = new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null),
                    FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                fileSecurity.AddAccessRule(rule);

                // The domain-relative groups are built from the current user's account domain SID.
                // If that SID or any of these rules cannot be built, the exception is logged as a
                // warning and the loop of domain rules stops where it failed.
                try
                {
                    SecurityIdentifier accountDomainSid = WindowsIdentity.GetCurrent().User.AccountDomainSid;

                    rule = new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, accountDomainSid),
                        FileSystemRights.FullControl, AccessControlType.Allow);
                    fileSecurity.AddAccessRule(rule);

                    rule = new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AccountEnterpriseAdminsSid, accountDomainSid),
                        FileSystemRights.FullControl, AccessControlType.Allow);
                    fileSecurity.AddAccessRule(rule);

                    rule = new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, accountDomainSid),
                        FileSystemRights.FullControl, AccessControlType.Allow);
                    fileSecurity.AddAccessRule(rule);

                    rule = new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AccountDomainGuestsSid, accountDomainSid),
                        FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                    fileSecurity.AddAccessRule(rule);
                }
                catch (Exception ex)
                {
                    log.Warning(ex.ToString());
                }

                // Runs after the try block, so the built-in rules, and any domain rules added
                // before a failure, still take effect.
                fi.SetAccessControl(fileSecurity);
            }
        }
    }
}
