/*
 * Opens or saves one attachment of a mail item, or saves all of them, according to the
 * OpenAttachmentType chosen at construction. DoWork dispatches on that mode. Opening first saves
 * the attachment into a temporary folder and then launches it by kind: executables after a
 * warning, ordinary files through the shell, and mail files either in this viewer or in a new
 * instance of the application. Saving uses folder or file dialogs whose starting folder is kept in
 * a static field shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Zaltenor.Mail;
using Zaltenor.Toys;
using Localizer = MessageViewer.LiteLocalizer;
using Context = MessageViewer.Context;

namespace Zaltenor.MV.Actions {

    #region Enums
    /// <summary>
    /// Обработка вложений письма
    /// </summary>
    public enum OpenAttachmentType {
        /// <summary>
        /// Открыть
        /// </summary>
        Open,
        /// <summary>
        /// Открыть с помощью
        /// </summary>
        OpenWith,
        /// <summary>
        /// Сохранить 
        /// </summary>
        Save,
        /// <summary>
        /// Сохранить всё
        /// </summary>
        SaveAll,
        /// <summary>
        /// Сохранить как
        /// </summary>
        SaveAs,
    }
    #endregion

    /// <summary>
    /// Действие, обработать вложение письма
    /// </summary>
    public class ActionProcessAttachment : Toys.Action {

        /// <summary>
        /// Defaults to Open; both constructors replace it with the caller's mode.
        /// </summary>
        private OpenAttachmentType _action = OpenAttachmentType.Open;
        private IMailItem _mail = null;
        /// <summary>
        /// Stays -1 unless the three-argument constructor sets it; SaveAll is the only mode that
        /// does not read it.
        /// </summary>
        private int _index = -1;

        #region Initialization
        /// <summary>
        /// Обработать вложения открытого письма
        /// </summary>
        /// <param name="mail">Письмо</param>
        /// <param name="action">Режим работы</param>
        public ActionProcessAttachment(IMailItem mail, OpenAttachmentType action)
            : base(Localizer.Action_OpenAtt_Name) {
            _action = action;
            _mail = mail;
        }
        /// <summary>
        /// Обработать вложение открытого письма
        /// </summary>
        /// <param name="mail">Письмо</param>
        /// <param name="attachmentIndex">Порядковый номер вложения письма</param>
        /// <param name="action">Режим работы</param>
        public ActionProcessAttachment(IMailItem mail, int attachmentIndex, OpenAttachmentType action)
            : base(Localizer.Action_OpenAtt_Name) {
            _action = action;
            _mail = mail;
            _index = attachmentIndex;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Выполнить действие
        /// </summary>
        protected override void DoWork() {
            // A mode outside the five listed values matches no case and does nothing.
            switch (_action) {
                case OpenAttachmentType.Open:
                    _Open();
                    break;
                case OpenAttachmentType.OpenWith:
                    _OpenWith();
                    break;
                case OpenAttachmentType.Save:
                    _Save();
                    break;
                case OpenAttachmentType.SaveAs:
                    _SaveAs();
                    break;
                case OpenAttachmentType.SaveAll:
                    _SaveAll();
                    break;
            }
        }

        private void _CheckLicense() {
        }
        #region Processing one attachment

        private void _Open() {
            try {
                _CheckLicense();
                // save attachment in TEMP folder
                string tmpFolder = TempFolder.CreateFolder();

                // The attachment is written into the temporary folder under its own file name
                // before anything is launched.
                string path = Path.Combine(tmpFolder, _AttachmentFileName(_index));
                _mail.SaveAttachment(_index, path);

                // Executable names go through a Yes/No warning first; files that are not mail
                // files open through their shell association.
                if (Zaltenor.Toys.ShellExecute.IsExecFileName(path))
                    _Execute(path);
                else
                    if (!Zaltenor.Mail.Helper.IsMailFile(path, false)) {
                        Zaltenor.Toys.ShellExecute.Open(path);
                    } else {
                        MailFileFormat format = Zaltenor.Mail.Helper.GetFileTypeByExtension(path);
                        // Eml, Mbox, Msg and Disk files are opened in this process through
                        // ActionOpenPaths with no container handler, so if the helper treats one
                        // as a container a not-supported message is shown instead. Any other mail
                        // format starts a new instance of this executable with the path as its
                        // argument.
                        if (format == MailFileFormat.Eml 
                            || format == MailFileFormat.Mbox
                            || format == MailFileFormat.Msg
                            || format == MailFileFormat.Disk)
                        {
                            string[] paths = new string[1] { path };
                            ActionOpenPaths aop = new ActionOpenPaths(paths, null);
                            aop.OpenFromCommandLine = true;
                            aop.OpenAttachment = true;
                            aop.Run();
                        } else {
                            // Запускаем новый экземпляр приложения для просмотра.
                            Assembly asm = Assembly.GetExecutingAssembly();
                            // The path is wrapped in quotes so that spaces in the folder or file
                            // name keep it a single argument.
                            Zaltenor.Toys.ShellExecute.Open(asm.Location, "\"" + path + "\"");
                        }
                    }//else
            } catch (Win32Exception ex) {
                // On native error code 1155 the action falls back to the Open With dialog for the
                // same attachment; other Win32 errors are shown with their message.
                if (1155 == ex.NativeErrorCode)
                    _OpenWith();
                else
                    NotifyBox.ShowError(Localizer.Action_OpenAtt_CantOpenAttachment, ex.Message);
            } catch (Exception e) {
                NotifyBox.ShowError(Localizer.Action_OpenAtt_CantOpenAttachment, e.Message);
            }

        }

        private void _OpenWith() {
            try {
                _CheckLicense();
                // save attachment in TEMP folder
                string tmp_folder = TempFolder.CreateFolder();
                string path = Path.Combine(tmp_folder, _AttachmentFileName(_index));
                _mail.SaveAttachment(_index, path);
                // Lets the user pick the program; a failure here is shown to the user and not
                // retried.
                Zaltenor.Toys.ShellExecute.OpenWith(path);
            } catch (Win32Exception ex) {
                NotifyBox.ShowError(Localizer.Action_OpenAtt_CantOpenAttachment, ex.Message);
            } catch (Exception e) {
                NotifyBox.ShowError(Localizer.Action_OpenAtt_CantOpenAttachment, e.Message);
            }
        }

        private void _Save() {
            _CheckLicense();
            // The folder dialog starts at the last chosen folder, and the attachment keeps its own
            // file name inside the chosen folder.
            using (FolderBrowserDialog fb = new FolderBrowserDialog()) {
                fb.SelectedPath = _lastFolder;
                if (DialogResult.OK == fb.ShowDialog(Context.MainForm)) {
                    // Stored before saving, so even a declined overwrite still remembers the
                    // folder.
                    _lastFolder = fb.SelectedPath;
                    string path = Path.Combine(fb.SelectedPath, _AttachmentFileName(_index));
                    _SaveOne(_index, path);
                }
            }
        }

        private void _SaveAs() {
            _CheckLicense();
            using (SaveFileDialog sfd = new SaveFileDialog()) {
                // Unlike Save, the user chooses the file name here; the folder of that name
                // becomes the next starting folder.
                sfd.InitialDirectory = _lastFolder;
                sfd.FileName = _AttachmentFileName(_index);
                if (DialogResult.OK == sfd.ShowDialog(Context.MainForm)) {
                    _lastFolder = Path.GetDirectoryName(sfd.FileName);
                    _mail.SaveAttachment(_index, sfd.FileName);
                }
            }
        }

        private void _SaveAll() {
            // With no attachments no dialog is shown.
            if (_mail.AttachmentCount > 0) {
                _CheckLicense();
                using (FolderBrowserDialog fb = new FolderBrowserDialog()) {
                    fb.SelectedPath = _lastFolder;
                    var dlgResult = fb.ShowDialog(Context.MainForm);
                    if (DialogResult.OK == dlgResult) {
                        _lastFolder = fb.SelectedPath;
                        // The wait cursor is restored in the finally block even if one save
                        // throws, which also stops the remaining saves.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        try {
                            for (int i = 0; i < _mail.AttachmentCount; i++) {
                                // Each attachment is saved by index into the chosen folder, with a
                                // separate question before overwriting each existing file.
                                _SaveOne(i, Path.Combine(_lastFolder, _AttachmentFileName(i)));
                            }
                        } finally {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                        }
                    }
                }
            }
        }

        private void _SaveOne(int index, string path) {
            // Only an existing file triggers the Yes/No question; No skips this attachment and Yes
            // overwrites the file.
            if (File.Exists(path)) {
                DialogResult res = NotifyBox.ShowQuestion(String.Format(Localizer.Action_OpenAtt_Exists,
                            _mail.GetAttachmentFileName(index)), MessageBoxButtons.YesNo);
                if (res == DialogResult.No)
                    return;
            }
            _mail.SaveAttachment(index, path);
        }

        private string _AttachmentFileName(int index) {
            // Path.GetFileName drops any directory part of the stored name, so docs\a.pdf becomes
            // a.pdf and the file lands directly in the target folder.
            return Path.GetFileName(_mail.GetAttachmentFileName(index));
        }
        #endregion

        #region Executing data
        private void _Execute(string path) {
            DialogResult res = NotifyBox.ShowMessage(
                                Localizer.Action_OpenAtt_ExeOpenWrnCaption,
                                Localizer.Action_OpenAtt_ExeOpenWrn,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            // Any answer other than Yes leaves the saved file unopened; a start failure is traced
            // as an alert instead of being shown in a dialog.
            if (DialogResult.Yes == res)
            {
                try
                {
                    Process.Start(path);
                }catch(Exception e)
                { 
                    Tracer.TraceException(e, true, ErrorLevel.Alert);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Static, so the dialogs of every instance start in the folder chosen by the last save in
        /// this process.
        /// </summary>
        private static string _lastFolder = String.Empty;
    }//ActionProcessAttachment     
}
