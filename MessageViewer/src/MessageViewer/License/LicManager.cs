/*
 * Exposes license state and activation actions as static members over one lazily created
 * QLM5LicProtector. Every property getter, LinkId, Deactivate and the keyed Activate overloads
 * call _ConstPolish first, so the protector is built and its Init run on first use. Cleanup
 * disposes it at shutdown. Activation errors arrive as EnvironmentException and are shown to the
 * user rather than rethrown. A success message appears only when activation worked and the
 * resulting license is not Expired. Deactivate2 wraps Deactivate with log capture and appends the
 * collected lines to a file under the user's application data folder.
 */
using System;
using System.Collections.Generic;

using System.Text;
using MessageViewer.Helpers;
using System.Windows.Forms;
using System.IO;
using DevExpress.XtraEditors;
using DevExpress.Skins;

namespace MessageViewer.License {
	// "Static" wrapper for QLM license tool
	public static class LicManager {
		/// <summary>
		/// Single shared protector, null until the first member that needs it calls _ConstPolish.
		/// </summary>
		private static QLM5LicProtector _qlm = null;
		/// <summary>
		/// Lines received from Log events while Deactivate2 runs, later appended to Release.log.
		/// </summary>
		private static List<string> _infos = new List<string>(1024);

		#region Band
		/// <summary>
		/// Creates the protector only when none exists yet, so later calls reuse the same instance
		/// and its cached license state.
		/// </summary>
		private static void _ConstPolish() {
			if(null == _qlm)
				_Polish();
		}

		/// <summary>
		/// Init may read a preinstalled key and try to activate it, so the first license query can
		/// involve registry access and activation.
		/// </summary>
		private static void _Polish() {
			_qlm = new QLM5LicProtector();
			_qlm.Init();
		}
		#endregion

		#region License related

		/// called at application shutting down
		/// cleans up resources
		public static void Cleanup() {
			// If no member ever created the protector, _qlm is null; that exception is swallowed
			// along with any Dispose failure, so shutdown never fails here.
			try {
				_qlm.Dispose();
			}
			catch(Exception) { }
		}

		/// <summary>
		/// The protector computes this once and caches it until Activate or Deactivate forces a
		/// recheck.
		/// </summary>
		public static LicType License {
			get {
				_ConstPolish();
				LicType ret = _qlm.License();
				return ret;
			}
		}

		public static int DaysLeft {
			get {
				_ConstPolish();
				return _qlm.DaysLeft();
			}
		}

		public static string PcKey {
			get {
				_ConstPolish();
				return _qlm.PcKey();
			}
		}

		/// <summary>
		/// Passes the activation key straight to the validator's static link-id lookup.
		/// </summary>
		public static string LinkId(string activationKey) {
			_ConstPolish();
			return _qlm.LicenseLinkId(activationKey);
		}

		public static string PcId {
			get {
				_ConstPolish();
				return _qlm.PcId();
			}
		}

		public static string SerialKey {
			get {
				_ConstPolish();
				return _qlm.SerialKey();
			}
		}

		/// <summary>
		/// EnvironmentException is shown in a message box instead of propagating; other exception
		/// types still reach the caller.
		/// </summary>
		public static void Deactivate() {
			try {
				_ConstPolish();
				_qlm.Deactivate();
			}
			catch(EnvironmentException ex) { ex.Show(); }
		}

		/// <summary>
		/// An empty setting skips the launch, and any failure reading settings or opening the
		/// address is ignored.
		/// </summary>
		public static void OpenBuyNowURL() {
			try {
				string s = Context.Settings.BuyURL;
				if(!String.IsNullOrEmpty(s))
					Exec.Open(s);
			}
			catch {
				return;
			}
		}
		#endregion



		private static void OnLogInfo(string message) {
			_infos.Add(message);
			if(_infos.Count == _infos.Capacity)
				_infos.RemoveAt(0);
			_infos.Add(DateTime.Now.ToString() + ":" + message);
		}

		/// <summary>
		/// Subscribes OnLogInfo to the error, warning and information events so messages produced
		/// during Deactivate are captured. It then appends everything in _infos to Release.log in a
		/// per-user Logs folder, creating the folder first if needed. Write errors are ignored. The
		/// handlers stay subscribed after this method returns, so later messages keep adding to
		/// _infos.
		/// </summary>
		public static void Deactivate2() {
			using(Log l = new Log("Deactivate2")) {
				Log.LogErrorEvent += OnLogInfo;
				Log.LogWarningEvent += OnLogInfo;
				Log.LogInformationEvent += OnLogInfo;
				// Lets pending window messages run before deactivation starts.
				Application.DoEvents();
				Deactivate();
				// Now save log
				try {
					string AppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
					string settingsDir = Path.Combine(AppData, "Zaltenor, LLC\\" + Properties.Resources.ShortProductName + "\\Logs");
					if(!Directory.Exists(settingsDir)) Directory.CreateDirectory(settingsDir);
					string settings = Path.Combine(settingsDir, "Release.log");
					// Append mode keeps lines from earlier runs in the same file.
					using(FileStream fs = File.Open(settings, FileMode.Append, FileAccess.Write)) {
						using(StreamWriter sw = new StreamWriter(fs, Encoding.UTF8)) {
							foreach(string s in _infos) {
								sw.WriteLine(s);
							}
						}
					}
				}
				catch {
				}
			}
		}

		/// <summary>
		/// Shows the registration dialog modally and reports true once it closes, whatever the user
		/// did in it.
		/// </summary>
		public static bool Activate() {
			Debug.WriteLine();
			bool ret = false;

            using (var form = new MessageViewer.GUI.RegistrationForm())
            {
                form.ShowDialog();
                ret = true;
            }
			return ret;
		}

		/// <summary>
		/// Tries offline validation first: if the key validates and the library says no online
		/// activation is needed, the two-argument overload stores it with an empty machine key.
		/// Otherwise, including when validation throws, it falls through to online activation
		/// through the protector.
		/// </summary>
		public static bool Activate(string key) {
			_ConstPolish();
			bool mustActivateOnline = true;
			try {
				if(_qlm.Validator.ValidateLicense(key, string.Empty, ref mustActivateOnline)) {
					if(!mustActivateOnline) {
						return Activate(key, string.Empty);
					}
				}
			}
			catch { }

			bool ret = false;
			try {
				ret = _qlm.Activate(key);
			}
			catch(EnvironmentException ex) { ex.Show(); }
			// Success is announced only when activation worked and the recomputed license is not
			// Expired.
			if(ret && (LicType.Expired != _qlm.License()))
				XtraMessageBox.Show(LiteLocalizer.TextRegSuccess);

			return ret;
		}

		/// <summary>
		/// Manual activation with a key and machine key supplied by the caller; an
		/// EnvironmentException becomes a message box and a false return.
		/// </summary>
		public static bool Activate(string key, string pckey) {
			_ConstPolish();
			bool ret = false;
			try {
				ret = _qlm.Activate(key, pckey);
			}
			catch(EnvironmentException ex) { ex.Show(); }
			if(ret && (LicType.Expired != License))
				XtraMessageBox.Show(LiteLocalizer.TextRegSuccess);
			return ret;
		}
	}

}
