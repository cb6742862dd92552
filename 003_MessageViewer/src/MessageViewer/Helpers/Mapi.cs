using System;

namespace MessageViewer.Helpers
{
    /// <summary>Sends mail through the desktop's Simple MAPI mail client.</summary>
    public static class Mapi
    {
        public static bool CanSend
        {
            get { throw new NotImplementedException(); }
        }

        public static bool Send(string body, string subject, string[] recipients)
        {
            throw new NotImplementedException();
        }
    }
}
