/*
 * Parses the process arguments into switches on Context and a mail file path, then drives the
 * Context life cycle. Init must run first: it parses, hooks the post-init handler and initializes
 * Context, while Run and Done just forward. Once Context raises EventPostInit, the handler applies
 * the text-body choice and opens the file if one was given. In print mode it then prints and
 * closes.
 */
using System;
using System.IO;

namespace MessageViewer
{
	public static class CommandLine
	{
        private static string _file;
        private static string[] _args;

        public static void Init(string[] args)
        {
            _args = args;

            // A parse failure is shown through Watcher.ShowCrash and then rethrown, so Context is
            // never initialized after a failed parse.
            try
            {
                _Parse();
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
                throw;
            }

            // The handler is attached before Context.Init, so it is in place whenever Init raises
            // EventPostInit.
            Context.EventPostInit += new EventHandler(_Context_EventPostInit);
            Context.InitSettings();
            Context.Init();
        }

        public static void Run()
        {
            Context.Run();
        }

        public static void Done()
        {
            Context.Done();
        }

        public static string File
        {
            get { return _file; }
        }

        static void _Context_EventPostInit(object sender, EventArgs e)
        {
            Context.MainForm.PlainTextBody = Context.PlainTextBody;
            if (!string.IsNullOrEmpty(File))
                Context.OpenMailFile(File);
            if (Context.Printing)
            {
                Context.MainForm.Print(false);
                Context.Close();
            }
        }

        /// <summary>
        /// Both flags are reset before the loop, so only switches in this call set them. Flags
        /// start with / or -, are case-insensitive, and unknown ones are ignored. Any non-flag
        /// argument becomes the file and the last one wins, so an empty final argument leaves _file
        /// empty and nothing is opened. When -t and -f both appear, the later one decides
        /// PlainTextBody.
        /// </summary>
        static void _Parse()
        {
            Context.PlainTextFormatDefined = false;
            Context.ReleaseLicense = false;
            
            if (_args.Length != 0)
            {
                foreach (string arg in _args)
                {
                    // An empty argument is no flag.
                    if (arg.Length > 0 && (arg[0] == '/' || arg[0] == '-'))
                    {
                        string flag = arg.Substring(1).ToLower();
                        if (flag == "p" || flag == "print")
                        {
                            Context.Silent = true;
                            Context.Printing = true;
                        }
                        else if (flag == "t" || flag == "text")
                        {
                            Context.PlainTextBody = true;
                            Context.PlainTextFormatDefined = true;
                        }
                        else if (flag == "f" || flag == "formatted")
                        {
                            Context.PlainTextBody = false;
                            Context.PlainTextFormatDefined = true;
                        }
                        else if (flag == "l" || flag == "log")
                        {
                            Context.StartLogOnStartup = true;
                        }
                        else if (flag == "r" || flag == "release")
                        {
                            Context.ReleaseLicense = true;
                        }

                    }
                    else _file = arg;
                }
            }
            else
            {
                // With no arguments at all, a welcome message file under the common
                // application-data folder is used instead, or nothing if that file is missing.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _file = Path.Combine(path, @"Zaltenor, LLC\" + MessageViewer.Properties.Resources.ShortProductName + @"\Welcome to MessageViewer Lite.eml");
                if (! System.IO.File.Exists(_file)) _file = null;
            }
        }
    }
}
