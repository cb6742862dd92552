/*
 * Read-only result of a license activation: the machine ID, the raw response, a message, the
 * license info object and a success flag. All are fixed in the constructor and exposed through
 * getters with no setters.
 */
namespace QLM
{
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    using QlmLicenseLib;

    [ComVisible(false)]
    internal class ActivateLicenseResult
    {
        #region Data members
        private string m_MachineID;
        private string m_Response;
        private string m_Message;
        private ILicenseInfo m_LicenseInfo;
        private bool m_Ok;
        #endregion

        /// <summary>
        /// Nothing is validated here; null arguments are stored as given and returned unchanged by
        /// the properties.
        /// </summary>
        public ActivateLicenseResult(string machineID, string response, string message, ILicenseInfo licenseInfo, bool activateOk)
        {
            m_MachineID = machineID;
            m_Response = response;
            m_Message = message;
            m_LicenseInfo = licenseInfo;
            m_Ok = activateOk;
        }

        #region Properties
        public string MachineID
        {
            get { return m_MachineID; }
        }

        public string Response
        {
            get { return m_Response; }
        }

        public string Message
        {
            get { return m_Message; }
        }

        public ILicenseInfo LicenseInfo
        {
            get { return m_LicenseInfo; }
        }

        public bool ActivateOk
        {
            get { return m_Ok; }
        }
        #endregion
    }
}
