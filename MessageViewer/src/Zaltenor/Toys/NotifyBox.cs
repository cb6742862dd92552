/*
 * Routes every message box to MessageViewer.Watcher: errors go to its ShowError and all other
 * boxes to ShowAsk. ShowQuestion and ShowWarning use Application.ProductName as the caption.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Zaltenor.Toys
{
    /// <summary>Message boxes owned by the program's main window.</summary>
    public static class NotifyBox
    {
        public static void ShowError(string caption, string message)
        {
            MessageViewer.Watcher.ShowError(caption, message);
        }

        public static DialogResult ShowQuestion(string text, MessageBoxButtons buttons)
        {
            return MessageViewer.Watcher.ShowAsk(Application.ProductName, text, buttons, MessageBoxIcon.Question);
        }

        public static DialogResult ShowMessage(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageViewer.Watcher.ShowAsk(caption, text, buttons, icon);
        }

        public static void ShowWarning(string text)
        {
            // The pressed button is discarded, and a warning only offers OK.
            MessageViewer.Watcher.ShowAsk(Application.ProductName, text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
