/*
 * Opens mail given as file paths, either by handing a container to the window that loads
 * containers or by reading a single message and showing it in its own window. ActionOpenPaths
 * looks only at the first path to choose which way to go. ActionOpenSeparate does the display and
 * picks how to load the mail item from the header's source format. Failures are traced or shown to
 * the user rather than thrown to the caller.
 */
using System.Collections.Generic;
using Zaltenor.Toys;

using Zaltenor.Mail;
using Zaltenor.Forms;
using System.Windows.Forms;
using Zaltenor.Export;
using Zaltenor.Export.Exporters;
using Zaltenor.MailDex.Lib.Messaging;
using Zaltenor.MailDex.Lib.Util;

using System;
using System.IO;
using System.Collections;
using Localizer = MessageViewer.LiteLocalizer;
using Context = MessageViewer.Context;


namespace Zaltenor.MV.Actions {
    /// <summary>
    /// Действие, открыть папки и письма из команды программы
    /// </summary>
    public class ActionOpenPaths:Toys.Action {
        #region Fields
        /// <summary>
        /// Paths to open; only the first one is checked, and for a single message only the first
        /// one is read.
        /// </summary>
        private ICollection<string> _paths = null;
        /// <summary>
        /// May be null; then container paths get a not-supported message instead of being opened.
        /// </summary>
        private Forms.IOpenFileFromWindowsHandler _openFileFromWindowsHandler = null;
        #endregion

        #region Properties

        /// <summary>
        /// Программа была запушена через команду
        /// </summary>
        public bool OpenFromCommandLine {
            get;
            set;
        }

        /// <summary>
        /// Будем открывать вложения
        /// </summary>
        public bool OpenAttachment {
            get;
            set;
        }

        /// <summary>
        /// Открываем другим приложением
        /// </summary>
        public bool OpenFromAnotherApp {
            get;
            set;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Действие, открыть файлы
        /// </summary>
        /// <param name="paths">Пути для открывания</param>
        public ActionOpenPaths(ICollection<string> paths, Forms.IOpenFileFromWindowsHandler openFileFromWindowsHandler)
            : base("","") {
            _paths = paths;
            OpenAttachment = false;
            OpenFromAnotherApp = false;
            _openFileFromWindowsHandler = openFileFromWindowsHandler;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Выполнить действие
        /// </summary>
        protected override void DoWork() {
            // An empty collection does nothing; otherwise the first element drives the whole
            // action.
            if (_paths.Count < 1) {
                return;
            }

            IEnumerator<string> en = _paths.GetEnumerator();
            en.MoveNext();
            string path = en.Current;

            // File.GetAttributes throws when the path cannot be reached, so a missing or
            // inaccessible first path is traced as an alert and the action ends before any
            // reading.
            try {
                System.IO.File.GetAttributes(path);
            } catch (Exception e) {
                Toys.Tracer.TraceException(e, true, Toys.ErrorLevel.Alert);
                return;
            }

            // For a container the whole collection is passed on, so the handler receives every
            // path and not just the first.
            if (Zaltenor.Mail.Helper.IsMailContainer(path)) {
                // With no handler, container paths are refused as the main window refuses them.
                if (_openFileFromWindowsHandler != null)
                    _openFileFromWindowsHandler.HandleOpeningFilesFromWindows(_paths);
                else
                    MessageViewer.Watcher.ShowInfo(Localizer.ErrNotSupFormat);
            } else {
                // For a path that is not a container, the message is read, wrapped as a header
                // bound to its path, and opened in a separate window through a nested action.
                Zaltenor.MailDex.Lib.Messaging.Message mail = MailReaderManager.Instance.ReadMessage(path, null);
                MailHeader link = Mail.MessageToMailHeader.Wrap(mail, path);
                ActionOpenSeparate act = new ActionOpenSeparate(link);
                act.Run();
            }
        }
        #endregion

    }//ActionOpenPaths     

    /// <summary>
    /// Действие, открыть письмо в отдельном окне
    /// </summary>
    public class ActionOpenSeparate:Toys.Action {
        #region Fields
        private MailLink _link = null;
        #endregion

        #region Initialization
        /// <summary>
        /// Действие, открывает письмо в отдельном окне
        /// </summary>
        /// <param name="link">Письмо</param>
        public ActionOpenSeparate(MailLink link)
            : base(Localizer.Action_OpenMail_Name, Localizer.Action_OpenMail_Description) {
            _link = link;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Выполнить действие
        /// </summary>
        protected override void DoWork() {
            try {
                IMailItem emailItem = null;

                // The link is cast with as, so the link given to the constructor is expected to be
                // a MailHeader.
                MailHeader header = _link as MailHeader;

                // Headers from a container format load their mail through the helper; any other
                // format is wrapped directly as a message item.
                if (Helper.IsMailContainer(header.SourceFormat)) {
                    emailItem = Helper.GetMailFromHeader(header);
                } else {
                    emailItem = new Mail.MessageMailItem(header);
                }


                // The main form is passed as the owner of the new window; any exception above is
                // traced as an alert.
                Ribbon.MailFormInNewWindowEx.DisplayEmail(emailItem, Context.MainForm);
            }catch(Exception e){Tracer.TraceException(e,true, ErrorLevel.Alert);}
        }
        #endregion

    }//ActionOpenSeparate     
}
