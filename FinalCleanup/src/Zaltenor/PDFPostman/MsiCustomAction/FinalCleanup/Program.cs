/*
 * Entry point for the cleanup custom action. It expects four command-line arguments of the form
 * name:value and keeps only the part after the first colon of each. It then creates a
 * FinalCleanupAction, runs it, and always disposes it. Argument or runtime errors are reported
 * through CustomAction.ReportByError.
 */
using System;


namespace Zaltenor.PDFPostman.MsiCustomAction.FinalCleanup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {

            CustomAction action = null;
            try
            {
                string[] args = System.Environment.GetCommandLineArgs();
                // args[0] is the executable path, so four real arguments need a length of at least
                // 5.
                if (args.Length < 5)
                {
                    CustomAction.ReportByError("Custom action error!", "Command line argument error");
                    return;
                }
                string APPDIR = args[1];
                // Cuts at the first colon only, so "APPDIR:C:\Prog" becomes "C:\Prog". With no
                // colon, IndexOf returns -1 and the whole argument is kept.
                APPDIR = APPDIR.Substring(APPDIR.IndexOf(':') + 1);
                string MsiManufacturer = args[2];
                MsiManufacturer = MsiManufacturer.Substring(MsiManufacturer.IndexOf(':') + 1);
                string MsiProductName = args[3];
                MsiProductName = MsiProductName.Substring(MsiProductName.IndexOf(':') + 1);
                string UPGRADINGPRODUCTCODE = args[4];
                UPGRADINGPRODUCTCODE = UPGRADINGPRODUCTCODE.Substring(UPGRADINGPRODUCTCODE.IndexOf(':') + 1);
                // Only APPDIR is required. An empty UPGRADINGPRODUCTCODE is valid and means a
                // plain uninstall.
                if (string.IsNullOrEmpty(APPDIR))
                {
                    CustomAction.ReportByError("Custom action error!", "APPDIR is empty!");
                    return;
                }

                action = new FinalCleanupAction(APPDIR, MsiManufacturer, MsiProductName, UPGRADINGPRODUCTCODE);
                action.DoAction();
            }
            catch (Exception ex)
            {
                CustomAction.ReportByError(ex.Message, string.Format("{0}\n\n{1}", ex.Message, ex.ToString()));
            }
            finally
            {
                // action is still null after an early return or a failed construction, so there is
                // nothing to dispose in those cases.
                if (action != null)
                {
                    action.Dispose();
                }
            }
        }
    }
}
