using System;

namespace MessageViewer.Helpers
{
    /// <summary>
    /// Logs the work of one function: its start, its lines and its end go to whoever listens to the
    /// three static events, each line prefixed with the function's name. It never throws, not even
    /// when a listener does.
    /// </summary>
    public sealed class Log : IDisposable
    {
        public delegate void LogDelegate(string message);

        public static event LogDelegate LogErrorEvent;
        public static event LogDelegate LogWarningEvent;
        public static event LogDelegate LogInformationEvent;

        private readonly string _function;

        public Log(string function)
        {
            _function = function;
            _Raise(LogInformationEvent, "begin");
        }

        public void Info(string message)
        {
            _Raise(LogInformationEvent, message);
        }

        public void Info(string message, Exception ex)
        {
            _Raise(LogInformationEvent, message + ": " + ex);
        }

        public void Warning(string message)
        {
            _Raise(LogWarningEvent, message);
        }

        public void Warning(string message, Exception ex)
        {
            _Raise(LogWarningEvent, message + ": " + ex);
        }

        public void Dispose()
        {
            _Raise(LogInformationEvent, "end");
        }

        private void _Raise(LogDelegate listeners, string message)
        {
            if (listeners == null)
                return;
            string line = _function + ": " + message;
            foreach (LogDelegate listener in listeners.GetInvocationList())
            {
                try
                {
                    listener(line);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
