using System;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace MessageViewer
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The library licence is set before command-line handling, ahead of any message
			// reading.
			Zaltenor.MailDex.Lib.License.LicenseManager.LicenseInfo = new Zaltenor.MailDex.Lib.License.LicenseInfo()
			{
				LicenseKey = "YOUR-LICENSE-KEY"
			};

			// Parse Command Line
			try
			{
				// If Init fails, the program exits without Run or Done. Once Init has succeeded,
				// Done runs even if Run threw.
				CommandLine.Init(args);
			}
			catch
			{
				return;
			}

			try
			{
				// Run program
				CommandLine.Run();
			}
			catch
			{
			}

			try
			{
				CommandLine.Done();
			}
			catch
			{
			}
		}
	}
}
