using System;

namespace MessageViewer.Helpers
{
    /// <summary>An expected error that is shown to the user as it is.</summary>
    public class EnvironmentException : Exception
    {
        private readonly string _caption;

        public EnvironmentException(string message)
            : base(message)
        {
        }

        public EnvironmentException(string caption, string message)
            : base(message)
        {
            _caption = caption;
        }

        public EnvironmentException(string caption, Exception inner)
            : base(inner.Message, inner)
        {
            _caption = caption;
        }

        public void Show()
        {
            Watcher.ShowError(_caption ?? LiteLocalizer.DefaultErrorCaption, Message);
        }
    }
}
