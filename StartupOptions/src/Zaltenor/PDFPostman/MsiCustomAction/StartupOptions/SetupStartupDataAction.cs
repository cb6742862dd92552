/*
 * Turns the installer's command-line arguments into a StartupOptions object, saves it to a
 * first-start data folder and adds access rules to the saved files and to the global uninstall
 * options file. The constructor strips each "Name:" prefix, logs the values, creates the target
 * folder and fills m_StartupOptions and flushDIR. DoAction must run after it, since
 * flushFirstStartData reads both fields. Permission failures are logged rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;

using Zaltenor.PDFPostman.API;

namespace Zaltenor.PDFPostman.MsiCustomAction.StartupOptions
{
	class SetupStartupDataAction : CustomAction
	{	// command line args:
		// 	[0]: FlushDIR:<custom_server_address>
		// 	[1]: UserLang:<user_lang>
		//		[2]: PIDKEY:<PIDKey>
		// 	[3]: UIACTIVATIONKEY:<UIActivationKey>
		// 	[4]: SupportPhone:<support_phone>
		// 	[5]: SupportWebLink:<support_web_link>
		// 	[6]: SupportEmail:<support_email>
		// 	[7]: ManufacturerWebLink:<manufacturer_web_link>
		// 	[8]: ProductWebLink:<product_web_link>
		// 	[9]: ByeNowWebLink:<byenow_web_link>
		Zaltenor.PDFPostman.API.StartupOptions m_StartupOptions = null;

		/// <summary>
		/// Full path of the first-start data folder, set in the constructor after the folder is
		/// created and checked again by flushFirstStartData before saving.
		/// </summary>
		private String flushDIR = null;

		/// <summary>
		/// Reads args by fixed position, starting at args[1] because args[0] is the executable path
		/// from Environment.GetCommandLineArgs: 1 settings dir, 2 language, 3 PIDKEY, 4
		/// UIACTIVATIONKEY, 5 to 10 support and web links, 11 to 13 UI switches. A missing index
		/// throws IndexOutOfRangeException, which Main shows in a message box.
		/// </summary>
		public SetupStartupDataAction(string[] args)
			: base()
		{
			String settingsDir = args[1];
			String userLang = args[2];
			String licenseKey = args[3];
			String supportKey = args[4];

#region parse basic args
			// Keeps the text after the first colon, so "FlushDIR:C:\Data" yields "C:\Data" because
			// the drive colon comes later; with no colon IndexOf gives -1, the start becomes 0 and
			// the whole string is kept.
			settingsDir = settingsDir.Substring(settingsDir.IndexOf(':') + 1);
			userLang = userLang.Substring(userLang.IndexOf(':') + 1);
			licenseKey = licenseKey.Substring(licenseKey.IndexOf(':') + 1);
			supportKey = supportKey.Substring(supportKey.IndexOf(':') + 1);

			LogLine("SettingsDIR is " + settingsDir);
			LogLine("UserLang is " + userLang);
			// Only whether each key is present is logged, so the key values stay out of the
			// install log.
			LogLine("PIDKEY is " + (string.IsNullOrEmpty(licenseKey) ? "not set" : "set"));
			LogLine("UIACTIVATIONKEY is " + (string.IsNullOrEmpty(supportKey) ? "not set" : "set"));
			
			// PIDKEY wins when non-empty; an empty PIDKEY falls back to UIACTIVATIONKEY, which may
			// itself be empty.
			string realLicenseKey = string.IsNullOrEmpty(licenseKey) ? supportKey : licenseKey;
			LogLine("The " + (string.IsNullOrEmpty(licenseKey) ? "UIACTIVATIONKEY" : "PIDKEY") + " key will be used as License Key option ...");
#endregion

		String supportPhone = args[5];
			String supportWebLink = args[6];
			String supportEmail = args[7];
			String manufacturerWebLink = args[8];
			String productWebLink = args[9];
			
			String byeNowWebLink = args[10];

	 		// Same prefix stripping as above; "SupportPhone:" with nothing after the colon yields
	 		// an empty string, not null.
	 		supportPhone = supportPhone.Substring(supportPhone.IndexOf(':') + 1);
			supportWebLink = supportWebLink.Substring(supportWebLink.IndexOf(':') + 1);
			supportEmail = supportEmail.Substring(supportEmail.IndexOf(':') + 1);
			manufacturerWebLink = manufacturerWebLink.Substring(manufacturerWebLink.IndexOf(':') + 1);
			productWebLink = productWebLink.Substring(productWebLink.IndexOf(':') + 1);
			byeNowWebLink = byeNowWebLink.Substring(byeNowWebLink.IndexOf(':') + 1);

			LogLine("SupportPhone is " + supportPhone);
			LogLine("SupportWebLink is " + supportWebLink);
			LogLine("SupportEmail is " + supportEmail);
			LogLine("ManufacturerWebLink is " + manufacturerWebLink);
			LogLine("ProductWebLink is " + productWebLink);
			LogLine("ByeNowWebLink is " + byeNowWebLink);

			String enableCheckForUpdatesUI = args[11];
			String enableManualBugreportingUI = args[12];
			String enableReleaseLicenseUI = args[13];
			
			// The UI switches stay as strings and are passed on unchanged; nothing here checks
			// what values they hold.
			enableCheckForUpdatesUI = enableCheckForUpdatesUI.Substring(enableCheckForUpdatesUI.IndexOf(':') + 1);
			enableManualBugreportingUI = enableManualBugreportingUI.Substring(enableManualBugreportingUI.IndexOf(':') + 1);
			enableReleaseLicenseUI = enableReleaseLicenseUI.Substring(enableReleaseLicenseUI.IndexOf(':') + 1);

			LogLine("EnableCheckForUpdatesUI is " + enableCheckForUpdatesUI);
			LogLine("EnableManualBugreportingUI is " + enableManualBugreportingUI);
			LogLine("EnableReleaseLicenseUI is " + enableReleaseLicenseUI);

#region for flush FirstStartData
			// The target folder is made from the first user argument, and it is created here so
			// that flushFirstStartData finds it existing.
			DirectoryInfo firstStartDataDI = new DirectoryInfo(correctPath(SpecFolders.CombineFirstStartDataInitialDir(settingsDir)));
			// CreateDirectory also creates any missing parent folders; a failure here throws out
			// of the constructor, so DoAction never runs.
			if (!firstStartDataDI.Exists)
				Directory.CreateDirectory(firstStartDataDI.FullName);

			// flushFirstStartData writes into this folder, so it must be set before DoAction runs.
			flushDIR = firstStartDataDI.FullName;
			LogLine("FlushDIR is " + flushDIR);

			LogLine("Initialize Zaltenor.PDFPostman.API.StartupOptions ...");
			// Language and the chosen license key go through the constructor; the remaining
			// options are set as properties afterwards.
			m_StartupOptions = new Zaltenor.PDFPostman.API.StartupOptions(userLang, realLicenseKey);
			
			m_StartupOptions.SupportPhone = supportPhone;
			m_StartupOptions.SupportWebLink = supportWebLink;
			m_StartupOptions.SupportEmail = supportEmail;
			m_StartupOptions.ManufacturerWebLink = manufacturerWebLink;
			m_StartupOptions.ProductWebLink = productWebLink;
			m_StartupOptions.ByeNowWebLink = byeNowWebLink;

			m_StartupOptions.EnableCheckForUpdatesUI = enableCheckForUpdatesUI;
			m_StartupOptions.EnableManualBugreportingUI = enableManualBugreportingUI;
			m_StartupOptions.EnableReleaseLicenseUI = enableReleaseLicenseUI;
#endregion
		}

		/// <summary>
		/// Opens the shared install log for appending, so each run adds its lines after earlier
		/// ones, and FileShare.Read lets other readers open the file while this writer holds it.
		/// The banner marks where this action's entries begin.
		/// </summary>
		protected override void InitLogFile()
		{
			m_LogFileName = SpecFolders.OnInstallLogFilePath;

			m_LogFile = File.Open(this.m_LogFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
			m_LogStream = new StreamWriter(m_LogFile, Encoding.UTF8);

			LogLine("+--------------------------------------+");
			LogLine("|        FirstStartData Action         |");
			LogLine("+--------------------------------------+");
		}

		/// <summary>
		/// Empty override: this class adds no cleanup of its own.
		/// </summary>
		protected override void DoAfterDispose()
		{
		}

		public override void DoAction()
		{
			// Saving comes first so the saved files get their permissions inside
			// flushFirstStartData; the uninstall options file is handled next even if the save
			// failed, because flushFirstStartData catches its own exceptions.
			flushFirstStartData();
			setPermissionsOfUninstallOptions();
		}

		private void flushFirstStartData()
		{
			try
			{
				LogLine("Begin flush FisrtStartData");

				if (m_StartupOptions == null)
				{
					LogLine("Fail to flush FisrtStartData because data is not defined");
					return;
				}

				// A missing language or key is only logged; the save still goes ahead with the
				// empty value.
				if (string.IsNullOrEmpty(m_StartupOptions.UserLang))
					LogLine("UserLang is not defined");
				if (string.IsNullOrEmpty(m_StartupOptions.PIDKey))
					LogLine("PIDKey is not defined");
				
				// Checked again because the folder may have been removed since the constructor
				// created it.
				if (!Directory.Exists(flushDIR))
				{
					LogLine("Fail to flush Zaltenor.PDFPostman.API.StartupOptions because Settings_DIR is not defined");
					return;
				}

				// try flush FirstStartData to default fileName
				// Zaltenor.PDFPostman.API.StartupOptions.Save: start directory and FileNameGlobal inside ...
				try
				{
					LogLine("Flush Zaltenor.PDFPostman.API.StartupOptions to " + flushDIR );
					
					// Save may return null or names of files that do not exist, so each name is
					// checked before its permissions are changed.
					string[] fileNames = Zaltenor.PDFPostman.API.StartupOptions.Save(m_StartupOptions, flushDIR);
					if (fileNames != null)
					{
						foreach (string fileName in fileNames)
							if (File.Exists(fileName))
							{
								LogLine("Set permissions of " + fileName );
								setPermissionsOfCommonAppDataFile(fileName);
							}
					}

					LogLine("Flush Zaltenor.PDFPostman.API.StartupOptions complete");
				}
				catch (Exception excSettings)
				{
					// Save errors are shown to the user and logged, then swallowed so DoAction can
					// go on to the uninstall options file.
					System.Windows.Forms.MessageBox.Show(
						String.Format("Fail to flush Zaltenor.PDFPostman.API.StartupOptions because {0}\n\n{1}", excSettings.Message, excSettings.ToString()), 
						excSettings.Message, 
						System.Windows.Forms.MessageBoxButtons.OK, 
						System.Windows.Forms.MessageBoxIcon.Hand);

					LogLine("Fail to flush Zaltenor.PDFPostman.API.StartupOptions because " +
					        excSettings.Message + ":\n" + excSettings.ToString());
				}
			}
			catch (Exception exc)
			{
				// Failures outside the inner block are logged without a message box.
				LogLine("Fail to flush Zaltenor.PDFPostman.API.StartupOptions because " +
				        exc.Message + ":\n" + exc.ToString());
			}
		}

		private void setPermissionsOfUninstallOptions()
		{
			string uninstallOptionsFileName = SpecFolders.GlobalUninstallOptionsFile;
			setPermissionsOfCommonAppDataFile(uninstallOptionsFileName);
		}

		/// <summary>
		/// Adds allow rules to the file's existing access list while keeping the rules already
		/// there: read for Users and Power Users, full control for Administrators, LocalSystem and
		/// LocalService, read and execute for Guests. A missing file is skipped silently, and any
		/// error is logged, not thrown.
		/// </summary>
		private void setPermissionsOfCommonAppDataFile(string fileName)
		{
			try
			{
				FileInfo fi = new FileInfo(fileName);
				if (!fi.Exists)
					return;

				FileSecurity fileSecurity = fi.GetAccessControl();

				FileSystemAccessRule fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), 
					FileSystemRights.Read, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null), 
					FileSystemRights.Read, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), 
					FileSystemRights.FullControl, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), 
					FileSystemRights.FullControl, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), 
					FileSystemRights.FullControl, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null), 
					FileSystemRights.ReadAndExecute, AccessControlType.Allow);
				fileSecurity.AddAccessRule(fsar);

				// The rules take effect only on this write; an exception before it leaves the
				// file's permissions unchanged.
				fi.SetAccessControl(fileSecurity);
			}
			catch (Exception exc)
			{
				LogLine(string.Format("Fail to set permissions of the file \"{0}\" because {1}:\n{2}", fileName, exc.Message, exc.ToString()));				
			}
		}

		/// <summary>
		/// Works like the file version but on a folder, and Users and Power Users get full control
		/// there instead of read.
		/// </summary>
		private void setPermissionsOfStartupOptionsFolder(String folderPath)
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(folderPath);
				if (!di.Exists)
					return;

				DirectorySecurity dirSecurity = di.GetAccessControl();

				FileSystemAccessRule fsar = null;
				
				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), 
					FileSystemRights.FullControl,  
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null), 
					FileSystemRights.FullControl, 
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), 
					FileSystemRights.FullControl, 
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), 
					FileSystemRights.FullControl, 
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), 
					FileSystemRights.FullControl, 
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				fsar = new FileSystemAccessRule(
					new SecurityIdentifier(WellKnownSidType.BuiltinGuestsSid, null), 
					FileSystemRights.ReadAndExecute, 
					AccessControlType.Allow);
				dirSecurity.AddAccessRule(fsar);

				// Domain group rules are built from the current user's account domain SID in their
				// own try block, so if that fails the error is logged and the local rules above
				// are still applied.
				try
				{
					SecurityIdentifier secIDCurrentDomain = WindowsIdentity.GetCurrent().User.AccountDomainSid;
				
					fsar = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, secIDCurrentDomain),
						FileSystemRights.FullControl,
						AccessControlType.Allow);
					dirSecurity.AddAccessRule(fsar);
				
					fsar = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.AccountEnterpriseAdminsSid, secIDCurrentDomain),
						FileSystemRights.FullControl,
						AccessControlType.Allow);
					dirSecurity.AddAccessRule(fsar);

					fsar = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, secIDCurrentDomain), 
						FileSystemRights.FullControl, 
						AccessControlType.Allow);
					dirSecurity.AddAccessRule(fsar);

					fsar = new FileSystemAccessRule(
						new SecurityIdentifier(WellKnownSidType.AccountDomainGuestsSid, secIDCurrentDomain), 
						FileSystemRights.ReadAndExecute, 
						AccessControlType.Allow);
					dirSecurity.AddAccessRule(fsar);
				}
				catch (Exception exc)
				{
					LogLine(exc.ToString());
				}
				
				// All rules added above are written to the folder in this single call.
				di.SetAccessControl(dirSecurity);
			}
			catch (Exception exc)
			{
				LogLine(string.Format("Fail to set permissions of the dir \"{0}\" because {1}:\n{2}", folderPath, exc.Message, exc.ToString()));				
			}
		}
	}
}
