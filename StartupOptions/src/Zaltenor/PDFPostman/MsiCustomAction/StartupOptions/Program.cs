/*
 * Entry point of an installer custom action: it checks that enough command-line arguments were
 * passed, builds a SetupStartupDataAction from them and runs it, showing any exception in a
 * message box.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace Zaltenor.PDFPostman.MsiCustomAction.StartupOptions
{
	static class Program
	{
		/// <summary>
		///  The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
    		CustomAction action = null;
    		
    		try
    		{
				String[] args = Environment.GetCommandLineArgs();

				// The action reads up to args[13]: the executable path and thirteen arguments.
				if (args.Length < 14)
				{
					System.Text.StringBuilder sbCmdLine = new System.Text.StringBuilder();
					sbCmdLine.AppendLine("Command line argument error");
					sbCmdLine.AppendLine();

					foreach (String str in args)
						sbCmdLine.AppendLine(str);
					
					// Too few arguments ends the run after this report, and the finally block
					// still runs with action null.
					CustomAction.ReportByError("Custom action error!", "Command line argument error");
					return;
				}
				
    			action = new SetupStartupDataAction(args);
    			action.DoAction();
    		}
    		catch (Exception exc)
    		{
				MessageBox.Show(
					String.Format("{0}\n\n{1}", exc.Message, exc.ToString())
					, exc.Message
					, MessageBoxButtons.OK
					, MessageBoxIcon.Error);
    		}
    		finally
    		{
    			// Only an action whose constructor finished is disposed; if the constructor threw,
    			// action is still null here.
    			if (action != null)
					action.Dispose();
    		}
		}
	}

}
