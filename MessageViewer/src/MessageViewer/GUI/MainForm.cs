/*
 * Main window of a mail viewer: a viewer control framed by DevExpress bars for the menu, a
 * navigation box with path history, and a status bar with zoom. Files come in through the open
 * dialog, the navigation box (Go button or Enter) and drag-and-drop, and every path goes to
 * Context.OpenMailFile. Deploy shows a message and Clear removes it; both toggle Print and Close.
 * Printing and closing share _printing and _closeAfterPrint under a lock, so a close request waits
 * until the print ends. The constructor calls LoadSettings to restore state from the saved layout,
 * and FormClosing calls SaveSettings to write it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraPrinting;
using Zaltenor.Mail;
using Zaltenor.MV;
using Zaltenor.MV.Ribbon.Controls;
using MessageViewer.Helpers;
using MessageViewer.License;
using MessageViewer.Properties;

namespace MessageViewer.GUI
{
	public class MainForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Settings, localisation, zoom and history are set up only at run time, not in the
		/// designer.
		/// </summary>
		public MainForm()
		{
			// InitializeComponent must run first, because every step below uses the bars and the
			// viewer it creates.
			InitializeComponent();

			// An empty caption leaves the title as the product name alone.
			Caption = "";
			StatusText = LiteLocalizer.TextAppReady;
			// Under the designer the steps below are skipped, so settings files, Context and
			// history are never touched there.
			if (!DesignMode)
			{
				// _Localize runs after LoadSettings, so its captions and tips are set after the
				// bar layout is restored from XML.
				LoadSettings();
				_Localize();
				// The processor links the zoom item's bar manager to the viewer, and ZoomManager
				// binds it to beiZoom, whose trackbar is limited to 1..20.
				IZoomInfoProcessor zoomInfoProcessor = new Zaltenor.MV.Ribbon.Controls.ZoomInfoProcessor(
					this.beiZoom.Manager, this.messageViewControl);
				this.zoomManager = new ZoomManager(zoomInfoProcessor, beiZoom);
				// These handlers are attached in code, so they exist only at run time and never in
				// the designer.
				this.repositoryItemComboBox1.KeyDown += this.repositoryItemComboBox1_KeyDown;
				this.repositoryItemComboBox1.EditValueChanged += this.repositoryItemComboBox1_EditValueChanged;
				// The combo starts with the stored history. AddToNavigateHistory rebuilds it
				// later.
				NavigateHistory.Fill(this.repositoryItemComboBox1.Items);
			}
		}

		/// <summary>
		/// Windows message id for a close request, checked in WndProc.
		/// </summary>
		private const int WM_CLOSE = 0x0010;
		/// <summary>
		/// Container for the non-visual components built with this.components, released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
		private DevExpress.XtraBars.Docking.DockManager dockManager1;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarManager barManager1;
		private DevExpress.XtraBars.Bar barNav;
		private DevExpress.XtraBars.Bar bar2;
		private DevExpress.XtraBars.Bar barStatus;
		private DevExpress.XtraBars.BarSubItem barSubItemFile;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;
		/// <summary>
		/// Viewer control that shows, prints and clears messages. View flags and zoom are applied
		/// to it.
		/// </summary>
		private ucMailViewer messageViewControl;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit3;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit4;
		/// <summary>
		/// Status bar text behind the StatusText property.
		/// </summary>
		private DevExpress.XtraBars.BarStaticItem barStatusText;
		/// <summary>
		/// The menu item captioned Close clears the shown message through
		/// barButtonItemClear_ItemClick and leaves the form open.
		/// </summary>
		private DevExpress.XtraBars.BarButtonItem barButtonItemClose;
		/// <summary>
		/// The Exit item is wired to barButtonItemClose_ItemClick, which closes the form or defers
		/// the close until a print ends.
		/// </summary>
		private DevExpress.XtraBars.BarButtonItem barButtonItemExit;
		private DevExpress.XtraBars.BarButtonItem barButtonItemPrint;
		private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar2;
		private DevExpress.XtraBars.BarButtonItem barButtonItemOpen;
		/// <summary>
		/// Navigation box whose EditValue holds the typed or chosen path.
		/// </summary>
		private DevExpress.XtraBars.BarEditItem barEditItem2;
		/// <summary>
		/// Combo editor of the navigation box. Its items mirror NavigateHistory.
		/// </summary>
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
		/// <summary>
		/// Go button, which opens the path in the navigation box.
		/// </summary>
		private DevExpress.XtraBars.BarButtonItem barButtonOpen;
		private DevExpress.XtraBars.BarSubItem barSubItemHelp;
		private DevExpress.XtraBars.BarButtonItem barButtonItemAbout;
		private DevExpress.XtraBars.BarButtonItem barButtonItemRegistration;
		private DevExpress.XtraBars.BarCheckItem barCheckItemStartLogging;
		private DevExpress.XtraBars.BarButtonItem barButtonItemOpenLogFile;

		/// <summary>
		/// This path holds the saved bar layout. Whether the file exists decides if LoadSettings
		/// restores state.
		/// </summary>
		private static System.String _properties_file =
			Path.Combine(Folder.DataFolder, Resources.MainFormPropertiesFile);
		private DevExpress.Utils.ToolTipController toolTipController1;
		private DevExpress.XtraBars.BarButtonItem barButtonItemBuyNow;
		private DevExpress.XtraBars.BarButtonItem barButtonItemCheckFileAssociations;
		private DevExpress.XtraBars.BarButtonItem barButtonItemCheckUpdateNow;
		private DevExpress.XtraBars.BarButtonItem barButtonItemConfigureUpdate;
		private BarSubItem barSubItemView;
		private BarCheckItem barCheckItemPlainText;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private DevExpress.XtraBars.BarButtonItem barButtonItem1;
		private DevExpress.XtraBars.BarButtonItem barButtonItemTransportHeader;
		private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        private DevExpress.XtraBars.BarCheckItem barCheckItemHTML;
        private DevExpress.XtraBars.BarButtonItem barButtonItem3;
        private DevExpress.XtraBars.BarCheckItem barCheckItemTransportHeader;
        private DevExpress.XtraBars.BarButtonItem barButtonItemUseLocalTime;
        private DevExpress.XtraBars.BarCheckItem barCheckItemUseLocalTime;
		/// <summary>
		/// Zoom trackbar item in the status bar, driven through zoomManager.
		/// </summary>
		private DevExpress.XtraBars.BarEditItem beiZoom;
		private DevExpress.XtraEditors.Repository.RepositoryItemZoomTrackBar repositoryItemZoomTrackBar1;
		private ZoomManager zoomManager;
		private BarCheckItem barItemDisplayRemoteImages;

		#region Public

		#region Methods

		/// <summary>
		/// A null or empty value shows the product name alone. "X" becomes "X - " followed by the
		/// product name.
		/// </summary>
		public string Caption
		{
			set
			{
				if (string.IsNullOrEmpty(value))
					this.Text = Application.ProductName;
				else
					this.Text = value + " - " + Application.ProductName;
			}
		}

		/// <summary>
		/// Passes straight through to the tray icon's visibility.
		/// </summary>
		public bool NotifyIconShown
		{
			get
			{
				return this.notifyIcon1.Visible;
			}
			set
			{
				this.notifyIcon1.Visible = value;
			}
		}

		///
		/// <summary>
		/// Shows plainText message, if true
		/// </summary>
		public bool PlainTextBody
		{
			// Forwards to the viewer only. Context, the saved settings and the View menu checks
			// are not changed.
			get
			{
				return this.messageViewControl.PlainTextBody;
			}
			set
			{
				this.messageViewControl.PlainTextBody = value;
			}
		}

		/// <summary>
		/// Set by DragEnter, read by DragOver and DragDrop. An empty value means the current drag
		/// was refused.
		/// </summary>
		string _drop_file_path = string.Empty;

		/// <summary>
		/// Print switches this text to the printing message and back to ready.
		/// </summary>
		public string StatusText
		{
			get
			{
				return this.barStatusText.Caption;
			}
			set
			{
				this.barStatusText.Caption = value;
			}
		}

		/// <summary>
		/// Print and Close are enabled only while a message is shown. Clear disables them again.
		/// </summary>
		public void Deploy(IMailItem mail)
		{
			// The subject becomes the window title. For example, "Hello" gives "Hello - " followed
			// by the product name. The mail must not be null.
			Caption = mail.Header.Subject;
			messageViewControl.ShowMessage(mail);
			barButtonItemPrint.Enabled = true;
			barButtonItemClose.Enabled = true;
		}

		public void Open()
		{
			// A new dialog is built on each call, so RestoreDirectory applies per dialog.
			System.Windows.Forms.OpenFileDialog ofdOpenMessage = new System.Windows.Forms.OpenFileDialog();
			ofdOpenMessage.CheckFileExists = true;
			ofdOpenMessage.RestoreDirectory = true;
			// Each filter entry is a "description|pattern" pair, and the pairs are joined with
			// "|".
			ofdOpenMessage.Filter = "All files (*.*)|*.*";
			ofdOpenMessage.Filter += "|All message files (*.msg;*.eml;*.emlx)|*.msg;*.eml;*.emlx";
			ofdOpenMessage.Filter += "|MSG files (*.msg)|*.msg";
			ofdOpenMessage.Filter += "|EML files (*.eml)|*.eml";
			ofdOpenMessage.Filter += "|EMLX files (*.emlx)|*.emlx";

			// FilterIndex is 1-based, so 2 selects the "All message files" entry.
			ofdOpenMessage.FilterIndex = 2;
			// The dialog is owned by Context.MainForm. Only an OK result passes the chosen path
			// on.
			if (System.Windows.Forms.DialogResult.OK == ofdOpenMessage.ShowDialog(Context.MainForm))
				Context.OpenMailFile(ofdOpenMessage.FileName);
		}

		/// <summary>
		/// True only while Print(bool) runs. It is read and written under lock(this).
		/// </summary>
		bool _printing = false;
		/// <summary>
		/// Set when a close request arrives during a print. Print reads it once the print ends.
		/// </summary>
		bool _closeAfterPrint = false;

		public void Print()
		{
			// The print dialog is shown unless the application runs silently.
			Print(!Context.Silent);
		}

		/// <summary>
		/// Prints under the form lock so that a close request arriving meanwhile only sets
		/// _closeAfterPrint. Close is called after the lock is released, and only if such a request
		/// came in during the print.
		/// </summary>
		public void Print(bool dialog)
		{
			bool to_close = false;
			// lock is reentrant. A WM_CLOSE or an Exit click handled on this same thread while the
			// viewer is still printing takes the lock too, sees _printing true and only sets
			// _closeAfterPrint.
			lock (this)
			{
				_printing = true;
				StatusText = LiteLocalizer.TextAppPrinting;
				// This call blocks until printing, and any dialog, is done. _printing stays true
				// for that whole time.
				messageViewControl.Print(dialog);
				StatusText = LiteLocalizer.TextAppReady;
				_printing = false;
				// The flag is copied under the lock so the decision to close rests on a consistent
				// read.
				to_close = _closeAfterPrint;
			}
			// Close runs outside the lock with _printing already false, so the close check in
			// WndProc lets it through.
			if (to_close)
				Close();
		}

		public void Clear()
		{
			messageViewControl.Clear();
			// Print and Close go back to their designer state, disabled, until the next Deploy.
			barButtonItemPrint.Enabled = false;
			barButtonItemClose.Enabled = false;
			Caption = "";
		}

		/// <summary>
		/// The combo items are rebuilt from NavigateHistory rather than appended to, so the list
		/// always mirrors the history's own order and contents.
		/// </summary>
		public void AddToNavigateHistory(string file)
		{
			// The box shows the file just opened.
			barEditItem2.EditValue = file;
			// The items are cleared first, so Fill does not add the history onto the old entries.
			repositoryItemComboBox1.Items.Clear();
			NavigateHistory.Add(file);
			NavigateHistory.Fill(repositoryItemComboBox1.Items);
		}

		/// <summary>
		/// Settings are restored only if the layout file exists, which means a previous session
		/// saved it. A first run starts centred and maximized. Any failure falls back to a
		/// maximized window.
		/// </summary>
		public void LoadSettings()
		{
			try
			{
				// When the stored LayoutVersion differs from the one in a saved layout, the
				// LayoutUpgrade handler resets the main menu.
				barManager1.LayoutVersion = MessageViewer.Properties.Settings.Default.LayoutVersion;
				// The handler is attached before RestoreLayoutFromXml at the end, which is where a
				// version mismatch is detected.
				barManager1.LayoutUpgrade += this._LayoutUpgradeEventHandler;
				if (System.IO.File.Exists(_properties_file))
				{
					// A form saved as minimized reopens maximized, so it never starts invisible on
					// the taskbar.
					if (Context.Settings.MainFormState == FormWindowState.Minimized)
						WindowState = FormWindowState.Maximized;
					else
						WindowState = Context.Settings.MainFormState;

					// Stored bounds apply only to a normal window, and SaveSettings records them
					// only in that state.
					if (WindowState != FormWindowState.Maximized)
					{
						// Manual start position is needed for WinForms to apply the stored
						// Location instead of placing the window itself.
						StartPosition = FormStartPosition.Manual;
						Location = Context.Settings.MainFormLocation;
						Size = Context.Settings.MainFormSize;
					}

					// In silent mode, or when the plain-text format was already set elsewhere, the
					// stored view choice does not override it.
					if (!Context.Silent && !Context.PlainTextFormatDefined)
						Context.PlainTextBody = Context.Settings.UsePlainTextBody;
					// The transport-header choice is restored only outside silent mode, like the
					// plain-text choice above.
					if (!Context.Silent)
						Context.TransportHeader = Context.Settings.TransportHeader;
					// The remote-images check is restored in every mode, silent or not.
					this.barItemDisplayRemoteImages.Checked = Context.Settings.DisplayRemoteImages;

					// HTML, Text and Transport Header share GroupIndex 1, so exactly one of them
					// is checked. Transport Header takes priority over plain text.
					if (Context.TransportHeader)
						barCheckItemTransportHeader.Checked = true;
					else if (Context.PlainTextBody)
						barCheckItemPlainText.Checked = true;
					else
						this.barCheckItemHTML.Checked = true;

					// Example: TransportHeader true and PlainTextBody true gives false here, which
					// matches the Transport Header choice above.
					barCheckItemPlainText.Checked = Context.PlainTextBody && !Context.TransportHeader;
					this.barCheckItemUseLocalTime.Checked = Context.Settings.ShowLocalTime;
					// The viewer receives the resolved flags, so the first message is shown in the
					// restored mode.
					messageViewControl.PlainTextBody = Context.PlainTextBody;
					messageViewControl.TransportHeader = Context.TransportHeader;
					// The bar layout is restored last, after the item states above are set.
					barManager1.RestoreLayoutFromXml(_properties_file);
				}
				else
				{
					// First run: no layout file exists, so nothing stored is read.
					StartPosition = FormStartPosition.CenterScreen;
					WindowState = FormWindowState.Maximized;
					Size = MaximumSize;
				}
			}
			catch
			{
				// Any exception, even after some settings were already applied, still leaves the
				// window maximized.
				WindowState = FormWindowState.Maximized;
			}
		}

		/// <summary>
		/// Errors are swallowed so that closing the form never fails on settings. Location and Size
		/// are kept only for a normal window, so the last normal bounds survive a maximized
		/// session.
		/// </summary>
		public void SaveSettings()
		{
			try
			{
				// The layout is written first. If that throws, none of the settings below are
				// updated.
				barManager1.SaveLayoutToXml(_properties_file);
				// A minimized state is stored as it is. LoadSettings turns it into maximized on
				// the next start.
				Context.Settings.MainFormState = this.WindowState;
				Context.Settings.DisplayRemoteImages = this.barItemDisplayRemoteImages.Checked;
				// A maximized session keeps the bounds recorded during the last normal session, so
				// restoring from maximized returns to them.
				if (WindowState != FormWindowState.Maximized)
				{
					Context.Settings.MainFormLocation = Location;
					Context.Settings.MainFormSize = Size;
				}
			}
			catch { }
		}

		void _Localize()
		{
			// Each of the three tips gets a title and a body from LiteLocalizer through a fresh
			// SuperToolTip.
			barButtonItemOpen.SuperTip = new SuperToolTip();
			SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
			args.Title.Text = LiteLocalizer.TipTOpenFile;
			args.Contents.Text = LiteLocalizer.TipCOpenFile;
			barButtonItemOpen.SuperTip.Setup(args);

			barButtonItemPrint.SuperTip = new SuperToolTip();
			SuperToolTipSetupArgs args2 = new SuperToolTipSetupArgs();
			args2.Title.Text = LiteLocalizer.TipTPrintMail;
			args2.Contents.Text = LiteLocalizer.TipCPrintMail;
			barButtonItemPrint.SuperTip.Setup(args2);

			barButtonOpen.SuperTip = new SuperToolTip();
			SuperToolTipSetupArgs args3 = new SuperToolTipSetupArgs();
			args3.Title.Text = LiteLocalizer.TipTNavigate;
			args3.Contents.Text = LiteLocalizer.TipCNavigate;
			barButtonOpen.SuperTip.Setup(args3);

			// These captions replace the English ones set in InitializeComponent.
			barSubItemFile.Caption = LiteLocalizer.Form_MainForm_Menu_File;
			barButtonItemOpen.Caption = LiteLocalizer.Form_MainForm_Menu_File_Open;
			barButtonItemClose.Caption = LiteLocalizer.Form_MainForm_Menu_File_Close;
			barButtonItemPrint.Caption = LiteLocalizer.Form_MainForm_Menu_File_Print;
			barButtonItemCheckFileAssociations.Caption = LiteLocalizer.Form_MainForm_Menu_File_CheckFileAssociation;
			barButtonItemExit.Caption = LiteLocalizer.Form_MainForm_Menu_File_Exit;

			barSubItemView.Caption = LiteLocalizer.Form_MainForm_Menu_View;

			barCheckItemPlainText.Caption = LiteLocalizer.Form_MainForm_Menu_View_Plain;
			this.barCheckItemTransportHeader.Caption = LiteLocalizer.Form_MainForm_Menu_Transport_Header;
			this.barItemDisplayRemoteImages.Caption = LiteLocalizer.Form_MainForm_Menu_DisplayRemoteImages;

			barSubItemHelp.Caption = LiteLocalizer.Form_MainForm_Menu_Help;
			barButtonItemAbout.Caption = LiteLocalizer.Form_MainForm_Menu_Help_About;
			barButtonItemBuyNow.Caption = LiteLocalizer.Form_MainForm_Menu_Help_BuyNow;
			barButtonItemRegistration.Caption = LiteLocalizer.Form_MainForm_Menu_Help_Registration;
			barCheckItemStartLogging.Caption = LiteLocalizer.Form_MainForm_Menu_Help_StartLoging;
			barButtonItemOpenLogFile.Caption = LiteLocalizer.Form_MainForm_Menu_Help_OpenLogFile;
			barButtonItemCheckUpdateNow.Caption = LiteLocalizer.Form_MainForm_Menu_Help_CheckUpdateNow;
			barButtonItemConfigureUpdate.Caption = LiteLocalizer.Form_MainForm_Menu_Help_ConfigureUpdate;
		}

		/// <summary>
		/// Buy Now stays enabled for every license type except Permanent.
		/// </summary>
		public void CheckViewMenuFlags()
		{
			// bl is true only for a Permanent license, and then Buy Now is disabled.
			bool bl = MessageViewer.License.LicManager.License == LicType.Permanent;
			barButtonItemBuyNow.Enabled = !bl;
		}
		#endregion //Methods

		#endregion //Public

		#region Private

		/// <summary>
		/// Raised while the layout is restored, when the saved layout version differs. Resetting
		/// the main menu drops its saved customisation.
		/// </summary>
		private void _LayoutUpgradeEventHandler(object sender, DevExpress.Utils.LayoutUpgradeEventArgs e)
		{
			barManager1.MainMenu.Reset();
		}

		/// <summary>
		/// Only a non-empty string is opened. The box is cleared before the file opens.
		/// </summary>
		private void barButtonOpen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// EditValue can be null or of another type. Only an actual string goes on.
			object o = barEditItem2.EditValue;
			if (null != o)
			{
				if (typeof(System.String) == o.GetType())
				{
					string file = o as string;
					if (!string.IsNullOrEmpty(file))
					{
						// The box is cleared before opening, so the path is not left in it
						// whatever OpenMailFile does.
						barEditItem2.EditValue = "";
						Context.OpenMailFile(file);
					}
				}
			}
		}

		private void barButtonItemOpen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Open();
		}

		/// <summary>
		/// This handler is wired to the Close item. It clears the shown message and leaves the form
		/// open.
		/// </summary>
		private void barButtonItemClear_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// Clearing goes through Context rather than calling this form's Clear directly.
			Context.Clear();
		}

		/// <summary>
		/// This handler is wired to the Exit item. Closing is postponed until the running print
		/// ends, in the same way as in WndProc.
		/// </summary>
		private void barButtonItemClose_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// Same lock as Print, so checking _printing and setting _closeAfterPrint cannot
			// interleave with a print starting or ending.
			lock (this)
			{
				if (_printing)
					_closeAfterPrint = true;
				else
					Close();
			}
		}

		private void barButtonItemPrint_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Print();
		}

		private void dockManager1_ClosedPanel(object sender, DevExpress.XtraBars.Docking.DockPanelEventArgs e)
		{
			// Closing a dock panel re-runs the license check for Buy Now.
			CheckViewMenuFlags();
		}

		private void barButtonItemBarCustomize_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			barManager1.Customize();
		}

		/// <summary>
		/// Enter without modifiers commits the typed text to the bar item first, then opens it as a
		/// path. The text is not checked here.
		/// </summary>
		private void repositoryItemComboBox1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (e.Modifiers == Keys.None)
				{
					// The typed text is committed to the bar item, because the editor text is not
					// yet the item's EditValue while Enter is being handled.
					this.barManager1.ActiveEditItemLink.EditValue = this.barManager1.ActiveEditor.Text;
					string path = this.barManager1.ActiveEditor.Text;
					Context.OpenMailFile(path);
				}
			}
		}

		private void repositoryItemComboBox1_EditValueChanged(object sender, System.EventArgs e)
		{
		}

		#endregion //Private

		private void barButtonItemAbout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// The About dialog is modal to this form and is disposed when it closes.
			using (AboutForm dlg = new AboutForm())
				dlg.ShowDialog(this);
		}

		/// <summary>
		/// Menu flags are refreshed only after a successful activation.
		/// </summary>
		private void barButtonItemRegistration_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// The menu flags are refreshed only when Activate reports success.
			if (MessageViewer.License.LicManager.Activate())
			{
				CheckViewMenuFlags();
			}
		}

		/// <summary>
		/// WM_CLOSE is held back while a print is running and is replayed by Print once it
		/// finishes. The lock makes the check of _printing and the setting of _closeAfterPrint one
		/// step.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_CLOSE)
			{
				// Other messages pass straight to the base WndProc without taking the lock.
				lock (this)
				{
					if (!_printing)
						base.WndProc(ref m);
					else
						_closeAfterPrint = true;
				}
			}
			else
				base.WndProc(ref m);
		}

		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Runs on every close path: Exit, a WM_CLOSE, and the deferred Close after a print.
			SaveSettings();
		}

		/// <summary>
		/// Once logging has started, this item is disabled and checked, and the log file item
		/// becomes available.
		/// </summary>
		private void barCheckItemStartLogging_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// The item states are read back from Watcher.LogStarted. If logging did not start, the
			// item stays enabled and unchecked.
			Watcher.StartLogging();
			e.Item.Enabled = !Watcher.LogStarted;
			this.barCheckItemStartLogging.Checked = Watcher.LogStarted;
			this.barButtonItemOpenLogFile.Enabled = Watcher.LogStarted;
		}

		private void barButtonItemOpenLogFile_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Watcher.OpenLogFile();
		}

		/// <summary>
		/// A drop is accepted only for exactly one file of a known mail type. The path is stored
		/// for DragOver and DragDrop, and it stays empty for anything else.
		/// </summary>
		private void MainForm_DragEnter(object sender, DragEventArgs e)
		{
			// Reset on each enter, so a path from an earlier drag is never reused.
			_drop_file_path = string.Empty;
			// For non-file data the cast gives null. Example: dropping two files gives Length 2,
			// so the path stays empty.
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (files != null && (files.Length == 1)
				&& (Mail.GetFileType(files[0]) != MessageViewer.Helpers.Mail.FileType.Unknown))
			{
				_drop_file_path = files[0];
			}
		}

		/// <summary>
		/// When the drop was refused at DragEnter, _drop_file_path is empty.
		/// </summary>
		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			Context.OpenMailFile(_drop_file_path);
		}

		/// <summary>
		/// The Copy cursor is shown only when DragEnter accepted the file.
		/// </summary>
		private void MainForm_DragOver(object sender, DragEventArgs e)
		{
			if (!string.IsNullOrEmpty(_drop_file_path))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void barButtonItemBuyNow_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			MessageViewer.License.LicManager.OpenBuyNowURL();
		}

		private void barButtonItemCheckFileAssociations_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// An existing association only shows an info message. Otherwise the association form
			// runs.
			if (FileAssociationsForm.CheckAssociation())
				Watcher.ShowInfo(LiteLocalizer.Form_FileAssoc_Already);
			else
				FileAssociationsForm.Run();
		}

		private void barButtonItemCheckNow_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Updater.CheckNow();
		}

		private void barButtonItemConfigure_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Updater.Configure();
		}

		/// <summary>
		/// Logging starts before the web view is initialised, so that logging requested at startup
		/// is already running during initialisation.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			if (Context.StartLogOnStartup)
				Watcher.StartLogging();
			// This also covers logging started before the form loaded, so the Help menu always
			// matches the log state.
			if (Watcher.LogStarted)
			{
				// Inside this branch LogStarted is true, so the start item is disabled and
				// checked, and the log file item is enabled.
				this.barCheckItemStartLogging.Enabled = !Watcher.LogStarted;
				this.barCheckItemStartLogging.Checked = Watcher.LogStarted;
				this.barButtonItemOpenLogFile.Enabled = Watcher.LogStarted;
			}
			// The web view is initialised last, after the logging decision.
			this.messageViewControl.InitWebView();
		}

		/// <summary>
		/// The three view handlers set the context, the saved settings and the viewer together,
		/// then reopen the last file so the new mode takes effect. Errors are ignored.
		/// </summary>
		private void barCheckItemHTML_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try
			{
				// HTML mode is the state with both flags false, which LoadSettings shows as the
				// HTML check.
				Context.PlainTextBody = false;
				Context.Settings.UsePlainTextBody = false;
				Context.TransportHeader = false;
				Context.Settings.TransportHeader = false;
				this.messageViewControl.TransportHeader = false;
				this.messageViewControl.PlainTextBody = false;
				Context.ReopenLastFile();

			}
			catch { }
		}

		private void barCheckItemPlainText_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try
			{
				// Text mode means PlainTextBody is true and TransportHeader is false. LoadSettings
				// restores this as the Text check.
				Context.PlainTextBody = true;
				Context.Settings.UsePlainTextBody = true;
				Context.TransportHeader = false;
				Context.Settings.TransportHeader = false;
				this.messageViewControl.TransportHeader = false;
				this.messageViewControl.PlainTextBody = true;
				Context.ReopenLastFile();
			}
			catch
			{
			}
		}

		private void barCheckItemTransportHeader_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try
			{
				// Transport Header clears PlainTextBody, so after any of the three handlers at
				// most one of the two flags is true.
				Context.PlainTextBody = false;
				Context.Settings.UsePlainTextBody = false;
				Context.TransportHeader = true;
				Context.Settings.TransportHeader = true;
				this.messageViewControl.TransportHeader = true;
				this.messageViewControl.PlainTextBody = false;
				Context.ReopenLastFile();

			}
			catch
			{
			}
		}

		/// <summary>
		/// The item's Checked state is stored and applied to the viewer.
		/// </summary>
		private void barCheckItemUseLocalTime_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try
			{
				// The chained assignment stores the check state in the settings and passes the
				// same value to the viewer.
				this.messageViewControl.ShowLocalTime = Context.Settings.ShowLocalTime = this.barCheckItemUseLocalTime.Checked;
				Context.ReopenLastFile();
			}
			catch { }
		}

		/// <summary>
		/// The current check state is stored, then the last file is reopened so the change takes
		/// effect.
		/// </summary>
		private void barDisplayRemoteImages_CheckedChanged( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
		{
			// This handler has no try block, unlike the view handlers above, so an exception from
			// ReopenLastFile reaches the caller.
			Context.Settings.DisplayRemoteImages = this.barItemDisplayRemoteImages.Checked;
			Context.ReopenLastFile();
		}

		protected override void Dispose(bool disposing)
		{
			// components holds the look-and-feel, dock manager, bar manager, tooltip controller
			// and tray icon created with this.components.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The base form is disposed in every case, whatever the disposing flag or the
			// container holds.
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer-maintained setup. Item Ids must stay unique and below MaxItemId, because saved
		/// layouts refer to items by Id.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
			this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
			this.barNav = new DevExpress.XtraBars.Bar();
			this.barButtonItemOpen = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemPrint = new DevExpress.XtraBars.BarButtonItem();
			this.barEditItem2 = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.barButtonOpen = new DevExpress.XtraBars.BarButtonItem();
			this.bar2 = new DevExpress.XtraBars.Bar();
			this.barSubItemFile = new DevExpress.XtraBars.BarSubItem();
			this.barButtonItemClose = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemCheckFileAssociations = new DevExpress.XtraBars.BarButtonItem();
			this.barCheckItemUseLocalTime = new DevExpress.XtraBars.BarCheckItem();
			this.barButtonItemExit = new DevExpress.XtraBars.BarButtonItem();
			this.barSubItemView = new DevExpress.XtraBars.BarSubItem();
			this.barCheckItemHTML = new DevExpress.XtraBars.BarCheckItem();
			this.barCheckItemPlainText = new DevExpress.XtraBars.BarCheckItem();
			this.barCheckItemTransportHeader = new DevExpress.XtraBars.BarCheckItem();
			this.barItemDisplayRemoteImages = new DevExpress.XtraBars.BarCheckItem();
			this.barSubItemHelp = new DevExpress.XtraBars.BarSubItem();
			this.barButtonItemAbout = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemBuyNow = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemRegistration = new DevExpress.XtraBars.BarButtonItem();
			this.barCheckItemStartLogging = new DevExpress.XtraBars.BarCheckItem();
			this.barButtonItemOpenLogFile = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemCheckUpdateNow = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemConfigureUpdate = new DevExpress.XtraBars.BarButtonItem();
			this.barStatus = new DevExpress.XtraBars.Bar();
			this.barStatusText = new DevExpress.XtraBars.BarStaticItem();
			this.beiZoom = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemZoomTrackBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemZoomTrackBar();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.barButtonItemTransportHeader = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemUseLocalTime = new DevExpress.XtraBars.BarButtonItem();
			this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemButtonEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemProgressBar2 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
			this.messageViewControl = new ucMailViewer();
			this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemZoomTrackBar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar2)).BeginInit();
			this.SuspendLayout();
			// 
			// defaultLookAndFeel1
			// 
			this.defaultLookAndFeel1.LookAndFeel.SkinName = "Blue";
			// 
			// dockManager1
			// 
			this.dockManager1.Form = this;
			this.dockManager1.MenuManager = this.barManager1;
			this.dockManager1.TopZIndexControls.AddRange(new string[] {
				"DevExpress.XtraBars.BarDockControl",
				"System.Windows.Forms.StatusBar",
				"DevExpress.XtraBars.Ribbon.RibbonStatusBar",
				"DevExpress.XtraBars.Ribbon.RibbonControl"});
			this.dockManager1.ClosedPanel += new DevExpress.XtraBars.Docking.DockPanelEventHandler(this.dockManager1_ClosedPanel);
			// 
			// barManager1
			// 
			this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
				this.barNav,
				this.bar2,
				this.barStatus});
			this.barManager1.Categories.AddRange(new DevExpress.XtraBars.BarManagerCategory[] {
				new DevExpress.XtraBars.BarManagerCategory("File", new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a")),
				new DevExpress.XtraBars.BarManagerCategory("Navigation", new System.Guid("570161b4-3e74-46a1-a959-50ea901efed4")),
				new DevExpress.XtraBars.BarManagerCategory("Other", new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde"))});
			this.barManager1.DockControls.Add(this.barDockControlTop);
			this.barManager1.DockControls.Add(this.barDockControlBottom);
			this.barManager1.DockControls.Add(this.barDockControlLeft);
			this.barManager1.DockControls.Add(this.barDockControlRight);
			this.barManager1.DockManager = this.dockManager1;
			this.barManager1.Form = this;
			this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
				this.barSubItemFile,
				this.barStatusText,
				this.barButtonItemOpen,
				this.barButtonItemClose,
				this.barButtonItemPrint,
				this.barButtonItemExit,
				this.barEditItem2,
				this.barButtonOpen,
				this.barSubItemHelp,
				this.barButtonItemAbout,
				this.barButtonItemRegistration,
				this.barCheckItemStartLogging,
				this.barButtonItemOpenLogFile,
				this.barButtonItemBuyNow,
				this.barButtonItemCheckFileAssociations,
				this.barButtonItemCheckUpdateNow,
				this.barButtonItemConfigureUpdate,
				this.barSubItemView,
				this.barCheckItemPlainText,
				this.barButtonItemTransportHeader,
				this.barButtonItem1,
				this.barButtonItem2,
				this.barButtonItem3,
				this.barCheckItemHTML,
				this.barCheckItemTransportHeader,
				this.barButtonItemUseLocalTime,
				this.barCheckItemUseLocalTime,
				this.beiZoom,
				this.barItemDisplayRemoteImages});
			this.barManager1.MainMenu = this.bar2;
			this.barManager1.MaxItemId = 60;
			this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
				this.repositoryItemTextEdit1,
				this.repositoryItemButtonEdit1,
				this.repositoryItemTextEdit2,
				this.repositoryItemTextEdit3,
				this.repositoryItemTextEdit4,
				this.repositoryItemProgressBar2,
				this.repositoryItemComboBox1,
				this.repositoryItemZoomTrackBar1});
			this.barManager1.StatusBar = this.barStatus;
			// 
			// barNav
			// 
			this.barNav.BarName = "Navigation bar";
			this.barNav.DockCol = 0;
			this.barNav.DockRow = 1;
			this.barNav.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.barNav.FloatLocation = new System.Drawing.Point(363, 173);
			this.barNav.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemOpen, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemPrint),
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Width, this.barEditItem2, "", true, true, true, 231),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonOpen)});
			this.barNav.OptionsBar.AllowQuickCustomization = false;
			this.barNav.OptionsBar.UseWholeRow = true;
			this.barNav.Text = "Navigation bar";
			// 
			// barButtonItemOpen
			// 
			this.barButtonItemOpen.Caption = "Open";
			this.barButtonItemOpen.CategoryGuid = new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a");
			this.barButtonItemOpen.Id = 24;
			this.barButtonItemOpen.ImageOptions.Image = global::MessageViewer.Properties.Resources.FileOpen;
			this.barButtonItemOpen.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O));
			this.barButtonItemOpen.Name = "barButtonItemOpen";
			this.barButtonItemOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemOpen_ItemClick);
			// 
			// barButtonItemPrint
			// 
			this.barButtonItemPrint.Caption = "Print";
			this.barButtonItemPrint.CategoryGuid = new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a");
			this.barButtonItemPrint.Enabled = false;
			this.barButtonItemPrint.Id = 17;
			this.barButtonItemPrint.ImageOptions.Image = global::MessageViewer.Properties.Resources.FilePrint;
			this.barButtonItemPrint.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P));
			this.barButtonItemPrint.Name = "barButtonItemPrint";
			this.barButtonItemPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemPrint_ItemClick);
			// 
			// barEditItem2
			// 
			this.barEditItem2.AutoFillWidth = true;
			this.barEditItem2.Caption = "Navigate";
			this.barEditItem2.CategoryGuid = new System.Guid("570161b4-3e74-46a1-a959-50ea901efed4");
			this.barEditItem2.Edit = this.repositoryItemComboBox1;
			this.barEditItem2.Id = 25;
			this.barEditItem2.Name = "barEditItem2";
			// 
			// repositoryItemComboBox1
			// 
			this.repositoryItemComboBox1.AutoHeight = false;
			this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
			this.repositoryItemComboBox1.ValidateOnEnterKey = true;
			// 
			// barButtonOpen
			// 
			this.barButtonOpen.Caption = "Go";
			this.barButtonOpen.CategoryGuid = new System.Guid("570161b4-3e74-46a1-a959-50ea901efed4");
			this.barButtonOpen.Id = 29;
			this.barButtonOpen.ImageOptions.Image = global::MessageViewer.Properties.Resources.Go;
			this.barButtonOpen.Name = "barButtonOpen";
			this.barButtonOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonOpen_ItemClick);
			// 
			// bar2
			// 
			this.bar2.BarName = "Main menu";
			this.bar2.DockCol = 0;
			this.bar2.DockRow = 0;
			this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.bar2.FloatLocation = new System.Drawing.Point(125, 282);
			this.bar2.FloatSize = new System.Drawing.Size(59, 24);
			this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemFile),
				new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemView),
				new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemHelp)});
			this.bar2.OptionsBar.DisableClose = true;
			this.bar2.OptionsBar.MultiLine = true;
			this.bar2.OptionsBar.UseWholeRow = true;
			this.bar2.Text = "Main menu";
			// 
			// barSubItemFile
			// 
			this.barSubItemFile.Caption = "File";
			this.barSubItemFile.Id = 0;
			this.barSubItemFile.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemOpen),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemClose),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemPrint, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemCheckFileAssociations, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItemUseLocalTime),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemExit)});
			this.barSubItemFile.Name = "barSubItemFile";
			// 
			// barButtonItemClose
			// 
			this.barButtonItemClose.Caption = "Close";
			this.barButtonItemClose.CategoryGuid = new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a");
			this.barButtonItemClose.Enabled = false;
			this.barButtonItemClose.Id = 13;
			this.barButtonItemClose.Name = "barButtonItemClose";
			this.barButtonItemClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemClear_ItemClick);
			// 
			// barButtonItemCheckFileAssociations
			// 
			this.barButtonItemCheckFileAssociations.Caption = "Check file associations";
			this.barButtonItemCheckFileAssociations.CategoryGuid = new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a");
			this.barButtonItemCheckFileAssociations.Id = 38;
			this.barButtonItemCheckFileAssociations.Name = "barButtonItemCheckFileAssociations";
			this.barButtonItemCheckFileAssociations.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemCheckFileAssociations_ItemClick);
			// 
			// barCheckItemUseLocalTime
			// 
			this.barCheckItemUseLocalTime.Caption = "Use local time";
			this.barCheckItemUseLocalTime.Id = 57;
			this.barCheckItemUseLocalTime.Name = "barCheckItemUseLocalTime";
			this.barCheckItemUseLocalTime.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemUseLocalTime_CheckedChanged);
			// 
			// barButtonItemExit
			// 
			this.barButtonItemExit.Caption = "Exit";
			this.barButtonItemExit.CategoryGuid = new System.Guid("33b64f26-3c01-4772-8e49-3f6c89b6369a");
			this.barButtonItemExit.Id = 15;
			this.barButtonItemExit.Name = "barButtonItemExit";
			this.barButtonItemExit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemClose_ItemClick);
			// 
			// barSubItemView
			// 
			this.barSubItemView.Caption = "View";
			this.barSubItemView.Id = 44;
			this.barSubItemView.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItemHTML),
				new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItemPlainText),
				new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItemTransportHeader),
				new DevExpress.XtraBars.LinkPersistInfo(this.barItemDisplayRemoteImages, true)});
			this.barSubItemView.Name = "barSubItemView";
			// 
			// barCheckItemHTML
			// 
			this.barCheckItemHTML.Caption = "HTML";
			this.barCheckItemHTML.GroupIndex = 1;
			this.barCheckItemHTML.Id = 52;
			this.barCheckItemHTML.Name = "barCheckItemHTML";
			this.barCheckItemHTML.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemHTML_CheckedChanged);
			// 
			// barCheckItemPlainText
			// 
			this.barCheckItemPlainText.Caption = "Text";
			this.barCheckItemPlainText.GroupIndex = 1;
			this.barCheckItemPlainText.Id = 47;
			this.barCheckItemPlainText.Name = "barCheckItemPlainText";
			this.barCheckItemPlainText.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemPlainText_CheckedChanged);
			// 
			// barCheckItemTransportHeader
			// 
			this.barCheckItemTransportHeader.Caption = "Transport Header";
			this.barCheckItemTransportHeader.GroupIndex = 1;
			this.barCheckItemTransportHeader.Id = 53;
			this.barCheckItemTransportHeader.Name = "barCheckItemTransportHeader";
			this.barCheckItemTransportHeader.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemTransportHeader_CheckedChanged);
			// 
			// barItemDisplayRemoteImages
			// 
			this.barItemDisplayRemoteImages.Caption = "_Display remote images";
			this.barItemDisplayRemoteImages.Id = 59;
			this.barItemDisplayRemoteImages.Name = "barItemDisplayRemoteImages";
			this.barItemDisplayRemoteImages.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barDisplayRemoteImages_CheckedChanged);
			// 
			// barSubItemHelp
			// 
			this.barSubItemHelp.Caption = "Help";
			this.barSubItemHelp.Id = 30;
			this.barSubItemHelp.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemAbout),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemBuyNow),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemRegistration),
				new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItemStartLogging, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemOpenLogFile),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemCheckUpdateNow, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemConfigureUpdate)});
			this.barSubItemHelp.Name = "barSubItemHelp";
			// 
			// barButtonItemAbout
			// 
			this.barButtonItemAbout.Caption = "About";
			this.barButtonItemAbout.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemAbout.Id = 32;
			this.barButtonItemAbout.Name = "barButtonItemAbout";
			this.barButtonItemAbout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemAbout_ItemClick);
			// 
			// barButtonItemBuyNow
			// 
			this.barButtonItemBuyNow.Caption = "BuyNow!";
			this.barButtonItemBuyNow.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemBuyNow.Id = 37;
			this.barButtonItemBuyNow.Name = "barButtonItemBuyNow";
			this.barButtonItemBuyNow.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemBuyNow_ItemClick);
			// 
			// barButtonItemRegistration
			// 
			this.barButtonItemRegistration.Caption = "Registration";
			this.barButtonItemRegistration.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemRegistration.Id = 33;
			this.barButtonItemRegistration.Name = "barButtonItemRegistration";
			this.barButtonItemRegistration.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemRegistration_ItemClick);
			// 
			// barCheckItemStartLogging
			// 
			this.barCheckItemStartLogging.Caption = "Start logging";
			this.barCheckItemStartLogging.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barCheckItemStartLogging.Id = 34;
			this.barCheckItemStartLogging.Name = "barCheckItemStartLogging";
			this.barCheckItemStartLogging.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemStartLogging_ItemClick);
			// 
			// barButtonItemOpenLogFile
			// 
			this.barButtonItemOpenLogFile.Caption = "Open log file";
			this.barButtonItemOpenLogFile.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemOpenLogFile.Enabled = false;
			this.barButtonItemOpenLogFile.Id = 35;
			this.barButtonItemOpenLogFile.Name = "barButtonItemOpenLogFile";
			this.barButtonItemOpenLogFile.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemOpenLogFile_ItemClick);
			// 
			// barButtonItemCheckUpdateNow
			// 
			this.barButtonItemCheckUpdateNow.Caption = "Check update now";
			this.barButtonItemCheckUpdateNow.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemCheckUpdateNow.Id = 41;
			this.barButtonItemCheckUpdateNow.Name = "barButtonItemCheckUpdateNow";
			this.barButtonItemCheckUpdateNow.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemCheckNow_ItemClick);
			// 
			// barButtonItemConfigureUpdate
			// 
			this.barButtonItemConfigureUpdate.Caption = "Configure update";
			this.barButtonItemConfigureUpdate.CategoryGuid = new System.Guid("48262862-1306-44e2-bb17-f32ef47f2dde");
			this.barButtonItemConfigureUpdate.Id = 42;
			this.barButtonItemConfigureUpdate.Name = "barButtonItemConfigureUpdate";
			this.barButtonItemConfigureUpdate.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemConfigure_ItemClick);
			// 
			// barStatus
			// 
			this.barStatus.BarName = "Status bar";
			this.barStatus.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
			this.barStatus.DockCol = 0;
			this.barStatus.DockRow = 0;
			this.barStatus.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
			this.barStatus.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.barStatusText, DevExpress.XtraBars.BarItemPaintStyle.Standard),
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Width, this.beiZoom, "", false, true, true, 104)});
			this.barStatus.OptionsBar.AllowQuickCustomization = false;
			this.barStatus.OptionsBar.DrawDragBorder = false;
			this.barStatus.OptionsBar.UseWholeRow = true;
			this.barStatus.Text = "Status bar";
			// 
			// barStatusText
			// 
			this.barStatusText.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
			this.barStatusText.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.barStatusText.Caption = "Status text";
			this.barStatusText.Id = 11;
			this.barStatusText.Name = "barStatusText";
			this.barStatusText.Size = new System.Drawing.Size(32, 0);
			this.barStatusText.Width = 32;
			// 
			// beiZoom
			// 
			this.beiZoom.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.beiZoom.Edit = this.repositoryItemZoomTrackBar1;
			this.beiZoom.EditValue = "10";
			this.beiZoom.EditWidth = 150;
			this.beiZoom.Id = 58;
			this.beiZoom.Name = "beiZoom";
			// 
			// repositoryItemZoomTrackBar1
			// 
			this.repositoryItemZoomTrackBar1.Maximum = 20;
			this.repositoryItemZoomTrackBar1.Minimum = 1;
			this.repositoryItemZoomTrackBar1.Name = "repositoryItemZoomTrackBar1";
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Manager = this.barManager1;
			this.barDockControlTop.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlTop.Size = new System.Drawing.Size(854, 66);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new System.Drawing.Point(0, 321);
			this.barDockControlBottom.Manager = this.barManager1;
			this.barDockControlBottom.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlBottom.Size = new System.Drawing.Size(854, 27);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new System.Drawing.Point(0, 66);
			this.barDockControlLeft.Manager = this.barManager1;
			this.barDockControlLeft.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlLeft.Size = new System.Drawing.Size(0, 255);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new System.Drawing.Point(854, 66);
			this.barDockControlRight.Manager = this.barManager1;
			this.barDockControlRight.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlRight.Size = new System.Drawing.Size(0, 255);
			// 
			// barButtonItemTransportHeader
			// 
			this.barButtonItemTransportHeader.Id = 54;
			this.barButtonItemTransportHeader.Name = "barButtonItemTransportHeader";
			// 
			// barButtonItem1
			// 
			this.barButtonItem1.Caption = "barButtonItem1";
			this.barButtonItem1.Id = 49;
			this.barButtonItem1.Name = "barButtonItem1";
			// 
			// barButtonItem2
			// 
			this.barButtonItem2.Caption = "barButtonItem2";
			this.barButtonItem2.Id = 50;
			this.barButtonItem2.Name = "barButtonItem2";
			// 
			// barButtonItem3
			// 
			this.barButtonItem3.Caption = "HTML";
			this.barButtonItem3.Id = 51;
			this.barButtonItem3.Name = "barButtonItem3";
			// 
			// barButtonItemUseLocalTime
			// 
			this.barButtonItemUseLocalTime.Caption = "Use local time";
			this.barButtonItemUseLocalTime.Id = 56;
			this.barButtonItemUseLocalTime.Name = "barButtonItemUseLocalTime";
			// 
			// repositoryItemTextEdit1
			// 
			this.repositoryItemTextEdit1.AutoHeight = false;
			this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
			// 
			// repositoryItemButtonEdit1
			// 
			this.repositoryItemButtonEdit1.AutoHeight = false;
			this.repositoryItemButtonEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton()});
			this.repositoryItemButtonEdit1.Name = "repositoryItemButtonEdit1";
			// 
			// repositoryItemTextEdit2
			// 
			this.repositoryItemTextEdit2.AutoHeight = false;
			this.repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
			// 
			// repositoryItemTextEdit3
			// 
			this.repositoryItemTextEdit3.AutoHeight = false;
			this.repositoryItemTextEdit3.Name = "repositoryItemTextEdit3";
			// 
			// repositoryItemTextEdit4
			// 
			this.repositoryItemTextEdit4.AutoHeight = false;
			this.repositoryItemTextEdit4.Name = "repositoryItemTextEdit4";
			// 
			// repositoryItemProgressBar2
			// 
			this.repositoryItemProgressBar2.Name = "repositoryItemProgressBar2";
			this.repositoryItemProgressBar2.PercentView = false;
			this.repositoryItemProgressBar2.ShowTitle = true;
			this.repositoryItemProgressBar2.Step = 1;
			// 
			// messageViewControl
			// 
			this.messageViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageViewControl.Location = new System.Drawing.Point(0, 66);
			this.messageViewControl.Margin = new System.Windows.Forms.Padding(4);
			this.messageViewControl.Name = "messageViewControl";
			this.messageViewControl.Size = new System.Drawing.Size(854, 255);
			this.messageViewControl.TabIndex = 5;
			this.messageViewControl.ZoomFactor = 1D;
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "MessageViewer Lite 24";
			// 
			// MainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(854, 348);
			this.Controls.Add(this.messageViewControl);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("MainForm.IconOptions.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MinimumSize = new System.Drawing.Size(200, 200);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "MainForm";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.MainForm_DragOver);
			((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemZoomTrackBar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

	}
}
