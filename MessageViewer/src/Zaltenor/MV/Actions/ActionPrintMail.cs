/*
 * Builds one print document from a set of mail items and then previews or prints it, through a
 * single PrintingManager shared by every instance. DoWork clears the manager, calls Begin, feeds
 * each item to AddMail and then calls End, and only after that shows the preview or prints. The
 * order matters because the manager accepts mail only between Begin and End. Outside console mode
 * a progress window lets the user cancel, which stops adding items and skips any output.
 */
using System.Collections.Generic;
using Zaltenor.Toys;
using Zaltenor.Forms;
using Zaltenor.Mail;
using Zaltenor.MV.Detail;
using System.Drawing.Printing;
using Zaltenor.Export.Exporters;
using System;

namespace Zaltenor.MV.Actions {
    internal class ActionPrintMail : Toys.Action {
        /// <summary>
        /// Static, so the report, its printer name and its page settings carry over from one print
        /// action to the next.
        /// </summary>
        private static PrintingManager _manager = null;
        private ICollection<IMailItem> _items = null;
        private bool _preview = true;
        /// <summary>
        /// Read only when ShowPreview is false.
        /// </summary>
        private bool _printDialog = true;

        public ActionPrintMail(ICollection<IMailItem> items)
            : base(Localizer.Action_PrintMail_Name, Localizer.Action_PrintMail_Description) {
            base.OnlySingle = true;
            _items = items;
        }

        #region Properties
        /// <summary>
        /// Отображать окно предварительного просмотра
        /// </summary>
        public bool ShowPreview {
            get {
                return _preview;
            }
            set {
                _preview = value;
            }
        }

        /// <summary>
        /// Отображать драйверное окно печати
        /// </summary>
        public bool ShowPrintDialog {
            get {
                return _printDialog;
            }
            set {
                _printDialog = value;
            }
        }

        /// <summary>
        /// Имя принтера, без обработки просто выводит документ на печать.
        /// </summary>
        public string PrinterName {
            get {
                return Manager.PrinterName;
            }
            set {
                // A null or empty name is ignored, and the printer set before stays in place.
                if (!String.IsNullOrEmpty(value))
                    Manager.PrinterName = value;
            }
        }

        /// <summary>
        /// Менеджер печати
        /// </summary>
        protected static PrintingManager Manager {
            // Created once; the date format and the ShowLocalTime setting are read on every call
            // but used only at first creation, so later changes to that setting do not reach an
            // existing manager.
            get {
                string dateFormat = "MM/dd/yyyy hh:mm:ss tt";
                bool showLocalTime = MessageViewer.Context.Settings.ShowLocalTime;
                if (_manager == null)
                    _manager = new PrintingManager(dateFormat, showLocalTime);
                return _manager;
            }
        }
        #endregion Properties


        protected override void DoWork() {
            if (_items.Count > 0) {
                ProgressForm progress = null;
                if (Context.ConsoleMode)
                {
                    progress = null;
                }else{
                    progress = new ProgressForm();
                    // Блокируем отложенное открытие.
                    progress.Delayed = false;
                }
                try {
                    // On the first run there is no manager yet, so nothing is cleared and the
                    // getter below creates a fresh one.
                    _manager?.Clear();
                    Manager.Begin();
                    if (null != progress) {
                        progress.CancelEnabled = true;
                        progress.Cancel += new EventHandler<CancelOperationKeepProgressFormEventArgs>(_Progress_Cancel);
                        progress.Show();
                    }

                    int i = 0;
                    // Progress is reported before each item, for example 0, 1, 2 of 3 for three
                    // items. Each added item is disposed right after being added, and a cancel
                    // breaks out before the current item is added.
                    foreach (IMailItem item in _items) {
                        if (null != progress)
                            progress.Progress(_items.Count, i++, item.Header.Subject);
                        if (!Canceled) {
                            Manager.AddMail(item);
                        } else {
                            break;
                        }
                        item.Dispose();
                    }
                    Manager.End();
                }
                finally {

                    // Runs even when adding fails, so the progress window is closed and its
                    // handler removed.
                    if (null != progress) {
                        progress.Cancel -= _Progress_Cancel;
                        progress.Close();
                    }
                    Context.ReleaseAllReferences();
                }
                // A cancelled run produces no preview and no printout.
                if (!Canceled) {
                    if (ShowPreview)
                        Manager.PrintPreview();
                    else
                        Manager.Print(ShowPrintDialog);
                }
            }

        }

        /// <summary>
        /// Raised by the progress window's cancel button; the flag is read inside the loop and
        /// after it.
        /// </summary>
        private void _Progress_Cancel(object sender, EventArgs e) {
            Canceled = true;
        }
    }//ActionPrintMail    
}
