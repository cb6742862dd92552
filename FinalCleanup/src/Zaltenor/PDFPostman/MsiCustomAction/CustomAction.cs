using System;
using System.IO;
using System.Windows.Forms;

namespace Zaltenor.PDFPostman.MsiCustomAction
{
    /// <summary>
    /// Base of the installer's custom actions: the derived action opens its own log in
    /// InitLogFile, which runs from the constructor, and every LogLine is flushed at once, so the
    /// lines written before a failure survive even when Dispose never runs.
    /// </summary>
    public abstract class CustomAction : IDisposable
    {
        protected string m_AppDir;
        protected string m_LogFileName;
        protected FileStream m_LogFile;
        protected StreamWriter m_LogStream;
        private bool m_Disposed;

        protected CustomAction()
        {
            InitLogFile();
        }

        protected CustomAction(string appDir)
            : this()
        {
            m_AppDir = appDir;
        }

        protected abstract void InitLogFile();

        protected abstract void DoAfterDispose();

        public abstract void DoAction();

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;

            if (m_LogStream != null)
                m_LogStream.Close();
            if (m_LogFile != null)
                m_LogFile.Close();
            m_LogStream = null;
            m_LogFile = null;

            DoAfterDispose();
        }

        /// <summary>
        /// Never throws; does nothing while no log is open.
        /// </summary>
        protected void LogLine(string text)
        {
            if (m_LogStream == null)
                return;
            try
            {
                m_LogStream.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, text));
                m_LogStream.Flush();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the error in a message box; where no box can be shown (no desktop), it goes to the
        /// standard error stream instead.
        /// </summary>
        public static void ReportByError(string caption, string message)
        {
            try
            {
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                Console.Error.WriteLine(caption + " " + message);
            }
        }

        /// <summary>
        /// The installer may hand a folder in quotes or with blanks around it; returns it as a full
        /// path.
        /// </summary>
        protected string correctPath(string path)
        {
            return Path.GetFullPath(path.Trim().Trim('"'));
        }
    }
}
