/*
 * Runs the viewer's life cycle as shared static state. InitSettings must come first, since
 * Settings, LastFolderToSave and the navigate history's static length all read the settings
 * object. After that, Init hooks the log and prepares the UI, Run builds the main form and blocks
 * in the message loop, and Done saves the history and settings. When the form first appears
 * (Shown, or Load when silent), _OnPostEvent runs once, checks activation and raises
 * EventPostInit. OpenMailFile reads one message through MailDex and hands it to the main form. Log
 * lines are buffered in memory and, once start-up is over, also appended to the log file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;
using System.Threading;
using MessageViewer.GUI;
using MessageViewer.License;
using MessageViewer.Helpers;
using Toys = Zaltenor.Toys;
using MailDex = Zaltenor.MailDex;
using DevExpress.XtraEditors;
using DevExpress.LookAndFeel;
using DevExpress.Skins;

namespace MessageViewer
{
    public static class Context
    {
        #region Fields

        private static MainForm             _main_form              = null;
        /// <summary>
        /// Set only after _OnPostEvent returns, so both form handlers run it at most once, and
        /// _CollectLogInfo does not append to the log file while start-up work is still running.
        /// </summary>
        private static bool                 _post_event_fired       = false;
        
        private static Properties.Settings  _settings               = null;
        /// <summary>
        /// Signalled by Terminate and polled by _Application_Idle, so the error report and exit
        /// happen in the UI loop whatever thread asked for them.
        /// </summary>
        private static ManualResetEvent     _terminateEvent         = new ManualResetEvent(false);
        /// <summary>
        /// Written before the event is set, so the idle handler sees it when it wakes.
        /// </summary>
        private static Exception            _terminateException     = null;

        private static bool                 _silent                 = false;
        private static string               _lastFile               = string.Empty;
        private static bool                 _plainText              = false;
        private static bool                 _transportHeader        = false;
        private static bool                 _plainTextDefined       = false;
        private static bool                 _printing               = false;
        private static bool                 _startLogOnStartup      = false;
        private static bool                 _releaseLicense         = false;

        #endregion

        #region Public Methods
        
        public static bool PlainTextBody
        {
            get { return _plainText; }
            set { _plainText = value; }
        }

        public static bool TransportHeader
        {
            get { return _transportHeader; }
            set { _transportHeader = value; }
        }

        public static bool PlainTextFormatDefined
        {
            get { return _plainTextDefined; }
            set { _plainTextDefined = value; }
        }

        public static bool Silent
        {
            get { return _silent; }
            set { _silent = value; }
        }

        public static bool Printing
        {
            get { return _printing; }
            set { _printing = value; }
        }

        public static bool ReleaseLicense
        {
            get { return _releaseLicense; }
            set { _releaseLicense = value; }
        }

        public static bool StartLogOnStartup
        {
            get { return _startLogOnStartup; }
            set { _startLogOnStartup = value; }
        }

        internal static Properties.Settings Settings
        {
            get { return _settings; }
        }

        public static MainForm MainForm
        {
            get { return _main_form; }
        }

        /// <summary>
        /// Falls back to the user's Personal folder when the stored directory is empty or no longer
        /// exists, and saves that fallback into the settings so later reads return it directly.
        /// </summary>
        public static string LastFolderToSave
        {
            get 
            {
                if ( (string.IsNullOrEmpty(Settings.LastDirectorySaveAsFile) ) ||
                        (!Directory.Exists(Settings.LastDirectorySaveAsFile)))
                {
                    LastFolderToSave = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return Settings.LastDirectorySaveAsFile; 
            }
            set { Settings.LastDirectorySaveAsFile = value; }
        }

        /// <summary>
        /// Needs InitSettings to have run, because NavigateHistory's static initializer reads
        /// Context.Settings on the first Load.
        /// </summary>
        public static void Init()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Hooked before the ReleaseLicense check, so log lines are collected on every path
                // through Init.
                Helpers.Log.LogErrorEvent       += _CollectLogInfo;
                Helpers.Log.LogWarningEvent     += _CollectLogInfo;
                Helpers.Log.LogInformationEvent += _CollectLogInfo;

                // In release mode Init skips the splash, the updater, skins and history, and Run
                // then only deactivates the license.
                if (ReleaseLicense)
                {
                    return;
                }


                if(!Silent)
                    SplashScreen.ShowIt();

                if ( !Silent )
                {
                    // NoErrors is true only for this start-up run and is reset right after it.
                    Updater.NoErrors = true;
                    Updater.Run(); 
                    Updater.NoErrors = false;
                }

                SkinManager.EnableFormSkins();
                LookAndFeelHelper.ForceDefaultLookAndFeelChanged();

                // The same FileLocker wraps the history save in Done.
                using (new FileLocker())
                {
                    NavigateHistory.Load();
                }
            }
            catch (EnvironmentException s)
            {
                // Both handlers report the failure and rethrow, so the caller still sees Init
                // fail.
                s.Show();
                throw;
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Settings that need upgrading are copied from the previous version into Default and saved
        /// before the shared instance is built, so that instance loads the upgraded values.
        /// </summary>
        public static void InitSettings()
        {
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            // A second call keeps the existing instance.
            if (null != _settings)
                return;

            using (new Toys.GlobalLocker())
            {
                // The instance is made thread-safe with SettingsBase.Synchronized, under a global
                // lock so only one creation runs at a time.
                _settings = (Properties.Settings)SettingsBase.Synchronized(new Properties.Settings());
            }
        }
        
        public static void Run()
        {
            try
            {
                if (ReleaseLicense)
                {
                    LicManager.Deactivate2();
                    return;
                }

                // MainForm stays null until this point, so OpenMailFile, Clear, Close and
                // CheckActivation must not run before Run.
                _main_form = new MainForm();
                
                // Silent mode uses Load because the form starts minimized and hidden from the
                // taskbar. Both handlers share the _post_event_fired guard.
                if ( !Silent )
                    _main_form.Shown += new EventHandler(_MainForm_Shown);
                else
                {
                    _main_form.WindowState = FormWindowState.Minimized;
                    _main_form.ShowInTaskbar = false;
                    _main_form.NotifyIconShown = true;
                    _main_form.Load += new EventHandler(_main_form_Load);
                }

                // Blocks until the main form closes, for example after CheckActivation fails.
                Application.Run(_main_form);
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
        }
        
        /// <summary>
        /// A failing EventAppExit handler is ignored so that saving still happens, and so is a
        /// history that cannot be saved, so the settings are still saved and the temp folder
        /// cleaned; settings that cannot be saved skip the cleanup without any message. The splash
        /// is always hidden.
        /// </summary>
        public static void Done()
        {
            try
            {
                if (null != EventAppExit)
                    EventAppExit(null, new EventArgs());
            }
            catch
            {
            }

            try
            {
                // History save failures are swallowed inside, so they do not stop Settings.Save.
                // Only a failure of the lock itself reaches the crash report.
                using (new FileLocker())
                {
                    try
                    {
                        try
                        {
                            NavigateHistory.Save();
                        }
                        catch
                        {
                        }
                        Settings.Save();
                        TempFolder.CleanUp();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Watcher.ShowCrash(ex);
            }
            finally
            {
                SplashScreen.HideIt();
            }
        }

        /// <summary>
        /// Does no UI work itself. It only stores the exception and signals the event that
        /// _Application_Idle polls.
        /// </summary>
        public static void Terminate(Exception e)
        {
            _terminateException = e;
            _terminateEvent.Set();
        }
        
        public static void OpenMailFile(string file)
        {
            // Stored before any check, so ReopenLastFile retries even a container file or a file
            // that failed to read.
            _lastFile = file;
            
            // The view is cleared first, so a read error leaves the form empty rather than showing
            // the previous message.
            Clear();
            
            // Container files are refused with a notice and never enter the navigate history.
            if (Zaltenor.Mail.Helper.IsMailContainer(file))
                Watcher.ShowInfo(LiteLocalizer.ErrNotSupFormat);
            else
            {   
                MainForm.AddToNavigateHistory(file);

                // Try to read message...
                Zaltenor.Mail.IMailItem mailFile = null;
                try
                {
                    MailDex.Lib.Messaging.Message message = MailDex.Lib.Util.MailReaderManager.Instance.ReadMessage(file, null);
                    mailFile = new Zaltenor.MV.Mail.MessageMailItem(message, file);
                    if (mailFile == null)
                        throw new EnvironmentException(LiteLocalizer.ErrCantReadMessage);
                }
                catch (Exception ex)
                {
                    // Read errors are shown but not rethrown. mailFile stays null and nothing is
                    // deployed.
                    Watcher.ShowError(ex);
                }

                if (mailFile != null)
                    MainForm.Deploy(mailFile);
            }
        }
        
        public static void ReopenLastFile()
        {
            if (!string.IsNullOrEmpty(_lastFile))
                OpenMailFile(_lastFile);
        }
        
        public static void Clear()
        {
            MainForm.Clear();
        }
        
        public static void Close()
        {
            MainForm.Close();
        }

        /// <summary>
        /// Lets the windows handle what is waiting before a long, blocking step.
        /// </summary>
        public static void Yield()
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Returns true when the program may keep running, and closes the main form otherwise.
        /// </summary>
        internal static bool CheckActivation()
        {
            bool result = false;

            try
            {
                // For an expired license the evaluation form runs, and the result is true only if
                // the license is no longer expired afterwards.
                if (LicType.Expired == LicManager.License)
                {
                    EvaluationForm.Run();
                    result = (LicType.Expired != LicManager.License);
                }
                else
                {
                    // Set before the evaluation form runs, so an EnvironmentException from that
                    // form still leaves the result true. The same exception in the expired branch
                    // leaves it false and closes the form.
                    result = true;
                    if (!Silent && (LicType.Evaluation == LicManager.License))
                        EvaluationForm.Run();
                }
            }
            catch(EnvironmentException)
            {
            }

            if (result == false)
                Close();

            return result;
        }

        private static void _main_form_Load(object sender, EventArgs e)
        {
            if (!_post_event_fired)
            {
                _OnPostEvent();
                _post_event_fired = true;
            }
        }

        private static void _MainForm_Shown(object sender, EventArgs e)
        {
            if (!_post_event_fired)
            {
                _OnPostEvent();
                _post_event_fired = true;
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// Holds every log line for the whole run. 1024 is only the starting capacity, and the list
        /// grows past it.
        /// </summary>
        private static List<string> _infos                  = new List<string>(1024);

        /// <summary>
        /// Joins the buffered lines, each followed by a newline. With no lines it returns an empty
        /// string.
        /// </summary>
        public static string LogInfo
        {
            get
            {
                string s = "";
                foreach(string info in _infos)
                {
                    s += info + Environment.NewLine;
                }
                return s;
            }
        }

        /// <summary>
        /// Keeps every log line for the header of a log started later, and once the log is started
        /// after start-up, appends the line to it.
        /// </summary>
        private static void _CollectLogInfo(string message)
        {
            _infos.Add(message);
            if (Watcher.LogStarted && _post_event_fired)
                OnLogInfo(message);
        }

        /// <summary>
        /// Appends one line to the log file. It is used both by _CollectLogInfo and as the
        /// temporary start-up subscriber.
        /// </summary>
        private static void OnLogInfo(string message)
        {
            File.AppendAllText(Watcher.LogFile, message + Environment.NewLine);
        }

        #endregion

        #region Internal handlers

        /// <summary>
        /// Runs once, after the main form first appears.
        /// </summary>
        private static void _OnPostEvent()
        {
            SplashScreen.HideIt();

            // While _post_event_fired is still false, _CollectLogInfo does not write to the file,
            // so these temporary subscriptions write the start-up lines directly. They are removed
            // below so that lines are not written twice once the flag is set.
            if (StartLogOnStartup)
            {
                Helpers.Log.LogErrorEvent       +=new Helpers.Log.LogDelegate(OnLogInfo);
                Helpers.Log.LogWarningEvent     +=new Helpers.Log.LogDelegate(OnLogInfo);
                Helpers.Log.LogInformationEvent +=new Helpers.Log.LogDelegate(OnLogInfo);
            }

            // EventPostInit is raised only after activation succeeds. Only EnvironmentException is
            // caught here, and other exceptions propagate out of the form's event.
            if (CheckActivation())
            {
                try
                {
                    if (null != EventPostInit)
                        EventPostInit(null, new EventArgs());
                }
                catch(EnvironmentException s)
                {
                    s.Show();
                }
            }

            if (StartLogOnStartup)
            {
                // Removing a newly created delegate works because delegates for the same static
                // method compare equal.
                Helpers.Log.LogErrorEvent       -= new Helpers.Log.LogDelegate(OnLogInfo);
                Helpers.Log.LogWarningEvent     -= new Helpers.Log.LogDelegate(OnLogInfo);
                Helpers.Log.LogInformationEvent -= new Helpers.Log.LogDelegate(OnLogInfo);
            }

            // Runs whether or not activation succeeded.
            MainForm.CheckViewMenuFlags();
        }

        private static void _AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception, so ex may be null. If ShowCrash fails,
                // the object's string form is reported instead.
                Exception ex = e.ExceptionObject as Exception;
                Watcher.ShowCrash(ex);
            }
            catch
            {
                try
                {
                    Watcher.ShowError(e.ExceptionObject.ToString());
                }
                catch
                {
                }
            }
        }

        private static void _Application_Idle(object sender, EventArgs e)
        {
            // Waits only 1 ms, so the idle loop is never held up. Reset stops the report from
            // repeating on later idle events.
            if (_terminateEvent.WaitOne(1, false))
            {
                _terminateEvent.Reset();
                Watcher.ShowError("Terminate exception: " + _terminateException?.ToString());
                Application.Exit();
            }
        }

        /// <summary>
        /// Reports the exception and ends the message loop. Failures while reporting are ignored.
        /// </summary>
        private static void _Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                Watcher.ShowError( "Thread exception: " + e.Exception?.ToString() ) ;
                Application.Exit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised once, from _OnPostEvent, and only when activation succeeds.
        /// </summary>
        public static event EventHandler            EventPostInit;
        /// <summary>
        /// Raised by Done with a null sender, before the history and settings are saved.
        /// </summary>
        public static event EventHandler            EventAppExit;

        #endregion
    }
}
