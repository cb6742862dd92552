/*
 * Implements license protectors behind a common abstract base that handles disposal.
 * QLM5LicProtector wraps a QLM.LicenseValidator, while PermanentLicProtector and
 * MissingLicProtector return fixed answers. In QLM5LicProtector, LoadKeys reads keys from the
 * validator's own storage and then from registry values. _CheckActivation computes license state
 * and caches it in _type and _daysleft until Activate or Deactivate clears _validated. Init looks
 * for a preinstalled key in a settings XML file or the registry when no real key is stored, and
 * activates it online or offline depending on what validation reports.
 */
using System;
using System.Runtime.InteropServices;
using MessageViewer.Helpers;
using Microsoft.Win32;
using System.Data;
using System.Xml;

namespace MessageViewer.License {

	// abstract class - for NAntTask
	public abstract class BaseLicProtector : IDisposable {
		public abstract LicType License();
		public abstract int DaysLeft();
		public abstract string SerialKey();
		/// <summary>
		/// Optional capabilities default to empty strings and to reporting success, so fixed-answer
		/// protectors only need to supply License, DaysLeft and SerialKey.
		/// </summary>
		public virtual string LicenseLinkId(string activationKey) { return string.Empty; }
		public virtual string PcId() { return string.Empty; }
		public virtual string PcKey() { return string.Empty; }
		public virtual bool Init() { return true; }
		public virtual bool Activate(string key) { return true; }
		public virtual bool Activate(string key, string pckey) { return true; }
		public virtual bool Deactivate() { return true; }

		#region IDisposable Members
		/// <summary>
		/// Set after the first disposal so repeated Dispose calls do nothing.
		/// </summary>
		private bool _Disposed = false;
		public void Dispose() {
			doDispose(true);
			GC.SuppressFinalize(this);
		}

		// move control outside - so IDisposable can't call 
		// virtual function from destructor
		private void doDispose(bool disposing) {
			// Exceptions from a subclass Dispose are swallowed and the object is still marked
			// disposed, so disposal is attempted at most once.
			if(_Disposed)
				return;
			try {
				Dispose(disposing);
			}
			catch(Exception) { }
			_Disposed = true;
		}

		/// <summary>
		/// Override point for subclasses; the base class holds nothing to free.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				// Free managed objects
			}
		}
		#endregion
	}

	#region QLM5 Protector

	public class QLM5LicProtector : BaseLicProtector {
		/// <summary>
		/// Cached results of _CheckActivation, starting as Expired with zero days until the first
		/// check runs.
		/// </summary>
		private LicType _type = LicType.Expired;
		private int _daysleft = 0;
		/// <summary>
		/// True once _CheckActivation has run; Activate and Deactivate reset it to force a
		/// recomputation.
		/// </summary>
		private bool _validated = false;

		/// <summary>
		/// Value names for a preinstalled key. PIDKEY is also the column read from Settings.xml,
		/// while Serial is tried only in the registry, after PIDKEY.
		/// </summary>
		private const string PidKeyString = "PIDKEY";
		private const string PidKeyString2 = "Serial";

		#region Tools for path manipulation

		/// <summary>
		/// Win32 call that sets the folder used to search for DLLs, so a retried validator creation
		/// can load its libraries from that folder.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool SetDllDirectory(string lpPathName);
		#endregion

		/// <summary>
		/// Hides all but the last four characters for logging. A 10-character key becomes four
		/// asterisks plus its last 4 characters, a key of four or fewer characters becomes just
		/// four asterisks, and null or empty is returned unchanged.
		/// </summary>
		private static string MaskKey(string key) {
			if(string.IsNullOrEmpty(key))
				return key;
			if(key.Length <= 4)
				return "****";
			return "****" + key.Substring(key.Length - 4);
		}

		#region Validator

		private QLM.LicenseValidator _validator = null;
		/// <summary>
		/// Creates the validator on first access. It first tries the default DLL search, then a
		/// folder under Common Program Files, then the library's add-in folder. Failures of the
		/// first two attempts are only logged, while a failure of the third is rethrown. An attempt
		/// whose folder does not exist is skipped, so the property can still return null.
		/// </summary>
		internal QLM.LicenseValidator Validator {
			get {
				if(null == _validator) {
					using(Log l = new Log("Protector.get_Validator()")) {
						try {
							_validator = new QLM.LicenseValidator();
						}
						catch(Exception exc) {
							l.Info("Error loading validator #1", exc);
						}
						if(null == _validator) {
							try {
								// Try another place
								string addinsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);
								string libname = System.IO.Path.Combine(addinsPath, "Zaltenor, LLC");
								if(System.IO.Directory.Exists(libname)) {
									QLM5LicProtector.SetDllDirectory(libname);
									_validator = new QLM.LicenseValidator();
								}
							}
							catch(Exception exc) {
								l.Info("Error loading validator #2", exc);
							}
						}
						if(null == _validator) {
							try {
								// Even another place
								string libpath = QLM.SystemInfoHelper.AddinFolder;
								l.Info("Trying local path " + libpath);
								if(System.IO.Directory.Exists(libpath)) {
									QLM5LicProtector.SetDllDirectory(libpath);
									_validator = new QLM.LicenseValidator();
								}
							}
							catch(Exception exc) {
								l.Info("Error loading validator #3", exc);
								throw exc;
							}
						}
					}
				}
				return _validator;
			}
		}
		#endregion

		#region Protector overrides

		/// <summary>
		/// Both getters run the cached check first, so they report the state as of the last
		/// _CheckActivation.
		/// </summary>
		public override LicType License() {
			_CheckActivation();
			return _type;
		}

		public override int DaysLeft() {
			_CheckActivation();
			return _daysleft;
		}

		/// <summary>
		/// Returns the activation key found by LoadKeys; PcKey returns the machine key from the
		/// same lookup.
		/// </summary>
		public override string SerialKey() {
			string skey = string.Empty, cskey = string.Empty;
			LoadKeys(ref skey, ref cskey);
			return skey;
		}

		public override string LicenseLinkId(string activationKey) {
			return QLM.LicenseValidator.GetLicenseLinkId(activationKey);
		}

		public override string PcId() {
			return QLM.LicenseValidator.GetStdMachineID();
		}

		public override string PcKey() {
			string skey = string.Empty, cskey = string.Empty;
			LoadKeys(ref skey, ref cskey);
			return cskey;
		}

		/// <summary>
		/// Releases the stored activation key, using the machine key instead when no activation key
		/// is stored. On success the stored keys are deleted and the state is recomputed at once.
		/// The result and both keys, masked, are logged in every case.
		/// </summary>
		public override bool Deactivate() {
			using(Log logfunc = new Log("Protector.Deactivate()")) {
				// Try to load machine key
				string activation_key = string.Empty, machinekey = string.Empty;
				LoadKeys(ref activation_key, ref machinekey);
				if(string.IsNullOrEmpty(activation_key))
					activation_key = machinekey;
				string message;
				bool done = Validator.ReleaseLicense(activation_key, out message);
				// With no machine key stored, a failed release still counts as done, so the local
				// keys are cleared anyway.
				if(!done && string.IsNullOrEmpty(machinekey))
					done = true;
				if(done) {
					DeleteKeys();
					_validated = false;
					_CheckActivation();
				}
				logfunc.Info(string.Format("Result: {0}\nMessage: {1}\nKey: {2}\nMachine Key: {3}", done.ToString(), message, MaskKey(activation_key), MaskKey(machinekey)));
				return done;
			}
		}

		/// <summary>
		/// Online activation: on success it stores the key with the computer key returned by the
		/// library and recomputes state. A refusal or a QLM.LicenseException becomes an
		/// EnvironmentException, so callers see either true or an exception, never false.
		/// </summary>
		public override bool Activate(string key) {
			bool ret = false;
			using(Log l = new Log("Protector.Activate()")) {
				try {
					QLM.ActivateLicenseResult r = Validator.ActivateLicense(key);
					if(r.ActivateOk) {
						// Save keys
						StoreKeys(key, r.LicenseInfo.ComputerKey);
						l.Info(string.Format("Key {0} is activated for {1}, QLM API Result:{2}", MaskKey(key), Environment.MachineName, r.Message));
						_validated = false;
						_CheckActivation();
						ret = true;
					}
					else {
						string S = string.Format("Key {0} activation failed for {1}: {2}", MaskKey(key), Environment.MachineName, r.Message);
						l.Warning(S);
						throw new EnvironmentException("Unable to activate application", S);
					}
				}
				catch(QLM.LicenseException ex) {
					l.Warning(ex.ToString());
					throw new EnvironmentException("Unable to activate application", ex);
				}
			}
			return ret;
		}

		/// <summary>
		/// Offline activation: the key pair is stored only when it validates and the library says
		/// no online activation is required. It clears _validated without recomputing, so the new
		/// state is evaluated on the next License or DaysLeft call. Both failure branches throw
		/// EnvironmentException, with a message telling whether online activation is needed.
		/// </summary>
		public override bool Activate(string key, string pckey) {
			bool ret = false;
			using(Log l = new Log("Protector.Activate() // manual mode")) {
				try {
					bool mustActivate = true;
					if(Validator.ValidateLicense(key, pckey, ref mustActivate) && !mustActivate) {
						// Save keys
						StoreKeys(key, pckey);
						l.Info(string.Format("Key {0} is valid for {1}", MaskKey(key), PcId()));
						_validated = false;
						ret = true;
					}
					else {
						if(mustActivate) {
							string S = string.Format("Online activation is needed for key {0}", MaskKey(key));
							l.Warning(S);
							throw new EnvironmentException("Unable to activate application", S);
						}
						else {
							string S = string.Format("Key {0} validation failed for {1}", MaskKey(key), PcId());
							l.Warning(S);
							throw new EnvironmentException("Unable to activate application", S);
						}
					}
				}
				catch(QLM.LicenseException ex) {
					l.Warning(ex.ToString());
					throw new EnvironmentException("Unable to activate application", ex);
				}
			}
			return ret;
		}

		/// <summary>
		/// True when pointers are 8 bytes, meaning the process runs as 64-bit.
		/// </summary>
		public static bool Is64BitProcess {
			get { return (IntPtr.Size == 8); }
		}

		/// <summary>
		/// Reads the first row of the Settings table in Settings.xml under the common application
		/// data folder and returns its PIDKEY column. Returns null when the file is absent, and an
		/// empty string when the data set name differs from the product short name or the table or
		/// row is missing. XML reading errors propagate to the caller; only errors while extracting
		/// the value are caught.
		/// </summary>
		private string PidkeyFromFile()
		{
			using(Log logfunc = new Log("Protector.PidkeyFromFile()")) {
				string AppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
				string settings = System.IO.Path.Combine(AppData, "Zaltenor, LLC\\" + Properties.Resources.ShortProductName + "\\Settings.xml");
				logfunc.Info("XML config path is " + settings);
				if(!System.IO.File.Exists(settings)) {
					logfunc.Info("Settings.xml does not exist");
					return null;
				}
				logfunc.Info("Begin reading XML");
				string pidkey = string.Empty;
				DataSet ds = new DataSet();
				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				// DTD processing is ignored and no resolver is set, so the reader fetches no
				// external entities or documents.
				xmlSettings.DtdProcessing = DtdProcessing.Ignore;
				xmlSettings.XmlResolver = null;
				using(XmlReader reader = XmlReader.Create(settings, xmlSettings)) {
					ds.ReadXml(reader);
				}

				// Trying to read PIDKEY from DS
				try {
					if(
						null != ds &&
						ds.DataSetName == Properties.Resources.ShortProductName) {
							DataTable t = ds.Tables["Settings"];
							if(null != t) {
								if(t.Rows.Count > 0) {
									DataRow r = t.Rows[0];
									pidkey = (string)r[PidKeyString];
								}
							}
					}
					logfunc.Info("PIDKEY = " + MaskKey(pidkey));
				}
				catch(Exception ex) {
					logfunc.Warning("Error, can't parse XML", ex);
				}
				return pidkey;
			}
		}

		/// <summary>
		/// Uses online activation when validation fails or asks for it, otherwise offline
		/// activation with an empty machine key. After success with a non-evaluation license it
		/// writes PIDKEYLoaded to the given registry key, so Init skips the preinstalled key from
		/// then on.
		/// </summary>
		private bool _ActivatePidkey(string pidkey, RegistryKey cu) {
			using(Log l = new Log("Protector._ActivatePidkey()")) {
				bool mustActivateAtStart = true;
				if(!Validator.ValidateLicense(pidkey, string.Empty, ref mustActivateAtStart)) {
					// A key that fails local validation is still sent for online activation, where
					// the library gives the final answer.
					mustActivateAtStart = true;
				}
				l.Info("License validated, must be activated = " + mustActivateAtStart.ToString());
				bool ok = mustActivateAtStart ? Activate(pidkey) : Activate(pidkey, string.Empty);
				if(ok) {
					// Save invalidation
					if(!_validator.IsEvaluation)
						cu.SetValue("PIDKEYLoaded", "True");
				}
				return ok;
			}
		}

		/// <summary>
		/// Acts only when no key is stored or the stored one is the built-in trial key. It opens or
		/// creates the per-user registry key and returns early if PIDKEYLoaded is set. Otherwise it
		/// looks for a key in Settings.xml, then PIDKEY, then Serial under that key. If none is
		/// found it repeats the search under the machine-wide key. Failures are logged and
		/// swallowed, and the method returns true unless an activation attempt returns false.
		/// </summary>
		public override bool Init() {
			using(Log functionLog = new Log("Protector.Init()")) {
				// Search for PIDKEY
				string skey = string.Empty, cskey = string.Empty;
				LoadKeys(ref skey, ref cskey);
				if(string.IsNullOrEmpty(skey) || skey == QLM.Const.BuiltinTrialKey) {
					functionLog.Info("Try to load PIDKEY");
					try {
						RegistryKey objHKCUSubKey = null;
						try {
							try {
								string REGKEY = "Software\\Zaltenor, LLC\\" + Properties.Resources.ShortProductName;
								functionLog.Info("Looking into HKCU\\" + REGKEY);
								objHKCUSubKey = Registry.CurrentUser.OpenSubKey(REGKEY, true);
							}
							catch(Exception HkcuEx) {
								functionLog.Warning("Can't read registry", HkcuEx);
							}
							// The key is created when missing so that PIDKEYLoaded can later be
							// written there.
							if(null == objHKCUSubKey)
							{
								try
								{
									objHKCUSubKey = Registry.CurrentUser.CreateSubKey("Software\\Zaltenor, LLC\\" + Properties.Resources.ShortProductName);
								}
								catch (Exception HkcuEx)
								{
									functionLog.Warning("No CU registry writing rights 1", HkcuEx);
								}
							}

							if(null != objHKCUSubKey) {
								string alreadyLoaded = objHKCUSubKey.GetValue("PIDKEYLoaded", "") as string;
								if(!string.IsNullOrEmpty(alreadyLoaded)) {
									functionLog.Info("PIDKEY loaded before");
									return true;
								}
								functionLog.Info("PIDKEY never loaded before");
								string key = PidkeyFromFile();
								if(string.IsNullOrEmpty(key))
									key = objHKCUSubKey.GetValue(PidKeyString, "") as string;
								if(string.IsNullOrEmpty(key))
									key = objHKCUSubKey.GetValue(PidKeyString2, "") as string;
								if(!string.IsNullOrEmpty(key)) {
									return _ActivatePidkey(key, objHKCUSubKey);
								}
							}
						}
						catch(Exception exc) {
							functionLog.Warning("Error on activate license", exc);
						}

						// Second chance to create the per-user key, because _ActivatePidkey writes
						// PIDKEYLoaded into it.
						if(null == objHKCUSubKey)
						{
							try
							{
								objHKCUSubKey = Registry.CurrentUser.CreateSubKey("Software\\Zaltenor, LLC\\" + Properties.Resources.ShortProductName);
							}
							catch (Exception HkcuEx)
							{
								functionLog.Warning("No CU registry writing rights 2", HkcuEx);
							}
						}

						// Machine-wide fallback, opened read-only; Settings.xml is checked again
						// before the registry values.
						RegistryKey objHKLMSubKey = Registry.LocalMachine.OpenSubKey("Software\\Zaltenor, LLC\\" + Properties.Resources.ShortProductName);
						if(null != objHKLMSubKey) {
							string key = PidkeyFromFile();
							if(string.IsNullOrEmpty(key))
								key = objHKLMSubKey.GetValue(PidKeyString, "") as string;

							if(string.IsNullOrEmpty(key))
								key = objHKLMSubKey.GetValue(PidKeyString2, "") as string;

							if(!string.IsNullOrEmpty(key)) {
								return _ActivatePidkey(key, objHKCUSubKey);
							}
						}
					}
					catch(Exception ex) {
						functionLog.Warning("Error loading PIDKEY", ex);
					}
				}
			}
			return true;
		}
		#endregion

		#region Key save/load

		/// <summary>
		/// Runs the library's startup validation once and caches the outcome. A valid license that
		/// needs activation maps to Evaluation. A valid one without that need maps to Evaluation or
		/// Permanent according to IsEvaluation. An invalid license or a QLM.LicenseException maps
		/// to Expired. _daysleft changes only for a valid license. _validated is set even after a
		/// license failure, so the result stays cached until Activate or Deactivate clears it.
		/// </summary>
		private void _CheckActivation() {
			if(_validated)
				return;
			using(Log logfunc = new Log("Protector._CheckActivation()")) {
				bool mustActivateAtStart = true;
				bool licenseValid = false;

				string skey = string.Empty, cskey = string.Empty;
				try {
					// Now load keys
					LoadKeys(ref skey, ref cskey);
					// Then validate
					licenseValid = Validator.ValidateLicenseAtStartup(ref mustActivateAtStart, skey, cskey);
					// Logs the checked key masked, showing the machine key when one exists and the
					// activation key otherwise.
					logfunc.Info(QLM.LicenseValidator.LogValidateKeyStatus("License Key", MaskKey(string.IsNullOrEmpty(cskey) ? skey : cskey), _validator.ValidateLicenseStatus, _validator.ValidateLicenseStatusMessage));
				}
				catch(QLM.LicenseException ex) {
					licenseValid = false;
					string s = string.Format("{0} - {1}", ex.Message, ex.ToString());
					Exception inner = ex.InnerException;
					// Walks the whole inner-exception chain so the log shows every nested cause.
					while(null != inner) {
						s += string.Format(" ( {0} )", inner.ToString());
						inner = inner.InnerException;
					}
					logfunc.Warning(s);
				}
				logfunc.Info(string.Format(
					"Validate license at startup\nLicenseValid: {0}\nNeedActivation: {1}\nIsEvaluation: {2}\nLicenseValidator StdMachineName: {3}\nLicenseValidator StdMachineID: {4}\nActivationKey: {5}\nComputerKey: {6}\n\n",
					licenseValid,
					mustActivateAtStart,
					_validator.IsEvaluation,
					QLM.LicenseValidator.GetStdMachineName(),
					QLM.LicenseValidator.GetStdMachineID(),
					MaskKey(skey),
					MaskKey(cskey)
					));
				if(licenseValid) {
					_daysleft = Validator.EvaluationRemainingDays;
					if(mustActivateAtStart) {
						_type = LicType.Evaluation;
					}
					else {
						if(Validator.IsEvaluation)
							_type = LicType.Evaluation;
						else
							_type = LicType.Permanent;
					}
				}
				else
					_type = LicType.Expired;
			}
			_validated = true;
		}


		bool IsTrue(int nVal1, int nVal2)
		{
			if ((nVal1 & nVal2) == nVal1 || (nVal1 & nVal2) == nVal2)
			{
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Saves the key pair in the validator's storage and mirrors it as LicenseKey and PCKey
		/// values in the per-user key from Helpers.Reg. Registry write errors are ignored, and the
		/// key is closed afterwards.
		/// </summary>
		public void StoreKeys(string serial, string pckey) {
			Validator.StoreKeys(serial, pckey);
			RegistryKey objHKCUSubKey = Helpers.Reg.GetHKCURegistryKey(RegistryKeyPermissionCheck.ReadWriteSubTree);
			try {
				objHKCUSubKey.SetValue("LicenseKey", serial);
				objHKCUSubKey.SetValue("PCKey", pckey);
			}
			catch(Exception) {
			}
			finally {
				objHKCUSubKey.Close();
			}
		}

		/// <summary>
		/// Clears the validator's stored keys and removes the mirrored values; values that are
		/// already gone are not an error, because DeleteValue is called with false.
		/// </summary>
		public void DeleteKeys() {
			Validator.DeleteKeys();
			// Try to find in registry key
			try {
				RegistryKey objHKCUSubKey = Helpers.Reg.GetHKCURegistryKey(RegistryKeyPermissionCheck.ReadWriteSubTree);
				if(null != objHKCUSubKey) {
					objHKCUSubKey.DeleteValue("LicenseKey", false);
					objHKCUSubKey.DeleteValue("PCKey", false);
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Prefers the keys held by the validator and returns at once when both are present.
		/// Otherwise it reads the per-user product key. The serial comes from ActivationKey, else
		/// from LicenseKey in the per-user helper key, else from LicenseKey in the machine-wide
		/// helper key. The machine key comes from PCKey. A registry value that is found overwrites
		/// the validator's value, while a missing one leaves it unchanged. If the per-user product
		/// key does not exist, no registry value is consulted.
		/// </summary>
		public void LoadKeys(ref string serial, ref string pckey) {
			using(Log logfunc = new Log("Protector.LoadKeys()")) {
				// Load internal values
				Validator.LoadKeys(ref serial, ref pckey);
				logfunc.Info("Internal key reading: " + MaskKey(serial) + ", pckey = " + MaskKey(pckey));
				if(!string.IsNullOrEmpty(serial) && !string.IsNullOrEmpty(pckey))
					return;

				// Try to find in registry key
				string key;

				string REGKEY = "Software\\Zaltenor, LLC\\" + Properties.Resources.ShortProductName;
				logfunc.Info("Trying registry at " + REGKEY);
				RegistryKey objHKCUSubKey = Registry.CurrentUser.OpenSubKey(REGKEY);
				if(null != objHKCUSubKey)
				{
					key = objHKCUSubKey.GetValue("ActivationKey", "") as string;
					if(!string.IsNullOrEmpty(key))
					{
						serial = key;
						logfunc.Info("Found ActivationKey=" + MaskKey(key));
					}
					else
					{
						RegistryKey regKey = Helpers.Reg.GetHKCURegistryKey(RegistryKeyPermissionCheck.ReadWriteSubTree);
						key = (regKey.GetValue("LicenseKey")) as string;
						if(!string.IsNullOrEmpty(key)) {
							serial = key;
							logfunc.Info("Found LicenseKey=" + MaskKey(key));
						}
						else
						{
							try
							{
								regKey = Helpers.Reg.GetHKLMRegistryKey(RegistryKeyPermissionCheck.ReadSubTree);
								if(null != regKey)
								{
									key = (regKey.GetValue("LicenseKey")) as string;
									if(!string.IsNullOrEmpty(key))
									{
										serial = key;
										logfunc.Info("Found HKLM LicenseKey=" + MaskKey(key));
									}
								}
							}
							catch
							{

							}
						}
					}
					key = objHKCUSubKey.GetValue("PCKey", "") as string;
					if(!string.IsNullOrEmpty(key)) {
						pckey = key;
						logfunc.Info("Found pckey=" + MaskKey(key));
					}
				}
				else {
					logfunc.Info("Not found");
				}
			}
		}
		#endregion
	}

	#endregion


	#region Permanent Protector

	/// <summary>
	/// Fixed-answer protector: always Permanent with -1 days left, and the base defaults make
	/// activation and deactivation report success.
	/// </summary>
	public class PermanentLicProtector : BaseLicProtector {
		public override LicType License() {
			return LicType.Permanent;
		}
		public override int DaysLeft() {
			return -1;
		}
		public override string SerialKey() {
			return "Unlimited site license";
		}
	}
	#endregion
	#region Missing Protector

	/// <summary>
	/// Always reports a Missing license with -1 days left and the text Missing as its serial.
	/// </summary>
	public class MissingLicProtector : BaseLicProtector {
		public override LicType License() {
			return LicType.Missing;
		}
		public override int DaysLeft() {
			return -1;
		}
		public override string SerialKey() {
			return "Missing";
		}
	}
	#endregion
}
