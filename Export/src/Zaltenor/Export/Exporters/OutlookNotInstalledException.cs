using System;

namespace Zaltenor.Export.Exporters
{
    /// <summary>
    /// Exception used when Outlook is not found on PC
    /// </summary>
    public class OutlookNotInstalledException:Exception
    {
        /// <summary>
        /// OutlookNotInstalledException constructor
        /// </summary>
        /// <param name="message"></param>
        public OutlookNotInstalledException(string message) : base(message) { }
        /// <summary>
        /// OutlookNotInstalledException constructor with the error that caused it
        /// </summary>
        public OutlookNotInstalledException(string message, Exception innerException) : base(message, innerException) { }
    }
}
