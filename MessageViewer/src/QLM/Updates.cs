/*
 * Defines an exception type for update-check failures, derived from LicenseException with message
 * and inner-exception constructors. It also defines a read-only record of the current version, an
 * available version, a download URL and release notes.
 */
namespace QLM
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    using QlmLicenseLib;

    using MessageViewer.Helpers;

    [ComVisible(false)]
    public class UpdatesCheckException : LicenseException
    {
        public UpdatesCheckException(string message) : base(message) {}
        public UpdatesCheckException(string message, Exception innerException) : base(message, innerException) {}
    }

    [ComVisible(false)]
    internal class Updates
    {
        #region Data members
        private Version m_CurrentVersion = null;
        private Version m_AvailableVersion = null;
        private string m_DownloadUrl = null;
        private string m_Notes = null;
        #endregion
        
        #region Constructors/Destructors

        /// <summary>
        /// With only the current version given, the available version equals the current one and
        /// the URL and notes are empty strings. Comparing AvailableVersion to CurrentVersion
        /// therefore finds no newer release.
        /// </summary>
        public Updates(Version currentVersion)
        {
            m_CurrentVersion = currentVersion;
            m_AvailableVersion = currentVersion;
            m_DownloadUrl = string.Empty;
            m_Notes = string.Empty;
        }

        /// <summary>
        /// Values are stored as given; nothing checks that availableVersion is newer or that the
        /// URL is set.
        /// </summary>
        public Updates(Version currentVersion, Version availableVersion, string downloadUrl, string notes)
        {
            m_CurrentVersion = currentVersion;
            m_AvailableVersion = availableVersion;
            m_DownloadUrl = downloadUrl;
            m_Notes = notes;
        }
        #endregion

        #region Properties
        public Version CurrentVersion
        {
            get { return m_CurrentVersion; }
        }

        public Version AvailableVersion
        {
            get { return m_AvailableVersion; }
        }

        public string DownloadUrl
        {
            get { return m_DownloadUrl; }
        }

        public string Notes
        {
            get { return m_Notes; }
        }
        #endregion
    }
}
