/*
 * Provides diagnostic and user-facing output helpers. It starts an optional log file chosen by the
 * user, writing a header with the product version and a system information dump. It also shows
 * error, info, question and crash dialogs. System information combines local and UTC time and the
 * current culture with the public properties of Application, SystemInformation and Environment,
 * read by reflection. The header is built once and cached, so its time stamps reflect the first
 * time it was needed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Globalization;
using DevExpress.XtraPrinting;
using DevExpress.XtraEditors;

using MessageViewer.Helpers;

namespace MessageViewer {
	public static class Watcher {
		/// <summary>
		/// Null until StartLogging succeeds; LogStarted reports whether it has been set.
		/// </summary>
		private static string   _log_file;
		/// <summary>
		/// Counter shown by TickShow, incremented before each display, so the first tick shows 1.
		/// </summary>
		private static int _tick_num = 0;
		private static string _header = null;

		#region Properties
		public static string LogFile {
			get { return _log_file; }
		}

		public static bool LogStarted {
			get { return _log_file != null; }
		}

		public static string SystemInfo {
			get { return _GenerateSystemInfo(); }
		}
		#endregion

		#region Visual debug

		public static void TickShow() {
			MessageBox.Show("Tick " + (++_tick_num).ToString());
		}
		#endregion

		#region Log file

		/// <summary>
		/// Does nothing once a log file is set. Otherwise it asks for a file, which may be new
		/// because CheckFileExists is false, and appends the header and Context.LogInfo. Only after
		/// the write succeeds does it record the path, so a failed write leaves logging off.
		/// </summary>
		public static void StartLogging() {
			if(!LogStarted) {
				OpenFileDialog OFD = new OpenFileDialog();
				OFD.Filter = "Text Files|*.txt|All Files|*.*";
				OFD.FileName = "MessageViewerLog.txt";
				OFD.Multiselect = false;
				OFD.CheckFileExists = false;

				if (DialogResult.OK == OFD.ShowDialog(Context.MainForm)) {
					using(FileStream fs = File.Open(OFD.FileName, FileMode.Append, FileAccess.Write)) {
						using(StreamWriter sw = new StreamWriter(fs, Encoding.UTF8)) {
							sw.WriteLine(Header);
							sw.WriteLine(Context.LogInfo);
							sw.Close();
						}
					}
					_log_file = OFD.FileName;
				}
			}
		}

		/// <summary>
		/// Built lazily once and reused for the rest of the process.
		/// </summary>
		private static string Header {
			get {
				if(null == _header) {
					_header = _InitHeader();
				}
				return _header;
			}
		}

		private static string _InitHeader() {
			string res =
				"==============================================================" + Environment.NewLine +
					Application.ProductName + " " + Application.ProductVersion + Environment.NewLine +
				"==============================================================" + Environment.NewLine + Environment.NewLine +
				_GenerateSystemInfo() + Environment.NewLine + Environment.NewLine +
				"--------------------------------------------------------------" + Environment.NewLine + Environment.NewLine;
			return res;
		}
		#endregion

		#region System help

		/// <summary>
		/// Sections appear in a fixed order: time, culture, a blank line, then one block per class,
		/// each followed by a blank line.
		/// </summary>
		private static string _GenerateSystemInfo() {
			StringBuilder sb = new StringBuilder();
			sb.Append(_GetTimeInfo());
			sb.Append(_GetCultureInfo());
			sb.Append(System.Environment.NewLine);
			sb.Append(_GenerateClassPropInfo(typeof(System.Windows.Forms.Application)));
			sb.Append(System.Environment.NewLine);
			sb.Append(_GenerateClassPropInfo(typeof(System.Windows.Forms.SystemInformation)));
			sb.Append(System.Environment.NewLine);
			sb.Append(_GenerateClassPropInfo(typeof(System.Environment)));
			sb.Append(System.Environment.NewLine);
			return sb.ToString();
		}

		private static string _GetTimeInfo() {
			StringBuilder sb = new StringBuilder();
			sb.Append("Local date / time: ");
			sb.Append(System.DateTime.Now.ToLongDateString());
			sb.Append(" / ");
			sb.Append(System.DateTime.Now.ToLongTimeString());
			sb.Append(System.Environment.NewLine);
			sb.Append("UTC date / time: ");
			sb.Append(System.DateTime.UtcNow.ToShortDateString());
			sb.Append(" / ");
			sb.Append(System.DateTime.UtcNow.ToShortTimeString());
			sb.Append(System.Environment.NewLine);
			return sb.ToString();
		}

		private static string _GetCultureInfo() {
			StringBuilder sb = new StringBuilder();
			CultureInfo ci = CultureInfo.CurrentCulture;
			sb.Append("Culture name: ");
			sb.Append(ci.Name);
			sb.Append(" / ");
			sb.Append(ci.EnglishName);
			sb.Append(" / ");
			sb.Append(ci.DisplayName);
			sb.Append(" / ");
			sb.Append(ci.NativeName);
			sb.Append(System.Environment.NewLine);
			return sb.ToString();
		}

		/// <summary>
		/// Lists each public property name and value of the given type, printing nothing after the
		/// colon for a null value. Any exception ends the listing and returns what was collected so
		/// far.
		/// </summary>
		private static string _GenerateClassPropInfo(Type ts) {
			string res = "";
			try {
				res += "Information from class: " + ts.FullName + Environment.NewLine;
				PropertyInfo[] props = ts.GetProperties();
				foreach(PropertyInfo p in props) {
					object o = p.GetValue(System.Windows.Forms.SystemInformation.PowerStatus, null);
					res += p.Name + ": " + (o != null ? o.ToString() : null) + System.Environment.NewLine;
				}
			}
			catch {}
			return res;
		}

		/// <summary>
		/// Opens the log with its associated program; failures are shown as an error dialog instead
		/// of being thrown.
		/// </summary>
		public static void OpenLogFile() {
			if(LogStarted) {
				try {
					Exec.Open(_log_file);
				}
				catch(Exception exc) {
					ShowError(LiteLocalizer.ErrCantOpenFile, exc.Message);
				}
			}
		}
		#endregion

		#region ShowError/ShowInfo

		public static void ShowError(string err) {
			ShowError(LiteLocalizer.DefaultErrorCaption, err);
		}

		/// <summary>
		/// The given caption and the message, separated by a blank line, form the body; the dialog
		/// title is the library's localized Error caption.
		/// </summary>
		public static void ShowError(string caption, string err) {
			GUI.SplashScreen.HideIt();
			string s = "";
			s += caption + ":";
			s += System.Environment.NewLine;
			s += System.Environment.NewLine;
			s += err;
			XtraMessageBox.Show(s, DevExpress.XtraEditors.Controls.Localizer.Active.GetLocalizedString(DevExpress.XtraEditors.Controls.StringId.CaptionError), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void ShowError(Exception ex) {
			ShowError(LiteLocalizer.DefaultErrorCaption, ex.Message);
		}

		public static void ShowInfo(string msg) {
			GUI.SplashScreen.HideIt();
			XtraMessageBox.Show(msg, LiteLocalizer.FormCaptionInfo, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void ShowInfo(string caption, string msg) {
			GUI.SplashScreen.HideIt();
			XtraMessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Builds a report from the exception text, the product name and version, and the system
		/// information, and puts it in CrashForm's Text.
		/// </summary>
		public static void ShowCrash(Exception e) {
			GUI.SplashScreen.HideIt();
			StringBuilder sb = new StringBuilder();
			sb.Append(e.ToString());
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			sb.Append("SOFTWARE VERSION");
			sb.Append(Application.ProductName + " " + Application.ProductVersion);
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			sb.Append("SYSTEM INFORMATION");
			sb.Append(Environment.NewLine);
			sb.Append("===================================");
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			sb.Append(SystemInfo);
			GUI.CrashForm form = new GUI.CrashForm();
			form.Text = sb.ToString();
			// CrashForm.Show shows it as a dialog, so this call returns once it is closed.
			form.Show();
		}

		/// <summary>
		/// Unlike the other dialogs, this one is owned by the main form, returns the user's choice
		/// and leaves the splash screen as it is.
		/// </summary>
		public static DialogResult ShowAsk(string caption, string msg, MessageBoxButtons buttons, MessageBoxIcon icon) {
			return XtraMessageBox.Show(Context.MainForm, msg, caption, buttons, icon);
		}
		#endregion
	}
}
