/*
 * Holds the settings for showing an activation-required message: the message text, three flags and
 * a timeout. Every constructor forwards to init, so any field not passed as an argument gets a
 * fixed default: an empty message, false flags and a timeout of 0. The four-argument constructor
 * is the exception and supplies a timeout of 10. The properties read and write the fields directly
 * with no checks, so callers can change any value after construction.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;

namespace QLM
{
    public class ActivationRequiredShowingOptions
    {
        private string _Message;
        private bool _AdditionalMessageOnly;
        private bool _CancelSendMode;
        private bool _AutoCloseWindow;
        private int _AutoCloseWindowTimeout;

        public ActivationRequiredShowingOptions()
        {
            // Uses an empty string rather than null, so Message starts non-null with this
            // constructor.
            init(string.Empty, false, false, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly)
        {
            init(message, additionalMessageOnly, false, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode)
        {
            init(message, additionalMessageOnly, cancelSendMode, false, 0);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow)
        {
            // The timeout becomes 10 here even when autoCloseWindow is false, while the
            // three-argument form leaves it at 0.
            init(message, additionalMessageOnly, cancelSendMode, autoCloseWindow, 10);
        }

        public ActivationRequiredShowingOptions(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow, int autoCloseWindowTimeout)
        {
            init(message, additionalMessageOnly, cancelSendMode, autoCloseWindow, autoCloseWindowTimeout);
        }

        /// <summary>
        /// This is the single place that assigns all five fields, so every constructor leaves each
        /// field set.
        /// </summary>
        private void init(string message, bool additionalMessageOnly, bool cancelSendMode, bool autoCloseWindow, int autoCloseWindowTimeout)
        {
            _Message = message;
            _AdditionalMessageOnly = additionalMessageOnly;
            _CancelSendMode = cancelSendMode;
            _AutoCloseWindow = autoCloseWindow;
            _AutoCloseWindowTimeout = autoCloseWindowTimeout;
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        public bool AdditionalMessageOnly
        {
            get { return _AdditionalMessageOnly; }
            set { _AdditionalMessageOnly = value; }
        }

        public bool CancelSendMode
        {
            get { return _CancelSendMode; }
            set { _CancelSendMode = value; }
        }

        public bool AutoCloseWindow
        {
            get { return _AutoCloseWindow; }
            set { _AutoCloseWindow = value; }
        }

        /// <summary>
        /// There is no range check, so zero or negative values are stored as given.
        /// </summary>
        public int AutoCloseWindowTimeout
        {
            get { return _AutoCloseWindowTimeout; }
            set { _AutoCloseWindowTimeout = value; }
        }
    }
}
