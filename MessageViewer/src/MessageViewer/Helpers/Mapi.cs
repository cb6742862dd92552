using System;
using System.Runtime.InteropServices;

namespace MessageViewer.Helpers
{
    /// <summary>Sends mail through the desktop's Simple MAPI mail client (MAPI32.DLL).</summary>
    public static class Mapi
    {
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_TO = 1;
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EIDSize;
            public IntPtr EntryID;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        [DllImport("MAPI32.DLL")]
        private static extern int MAPILogoff(IntPtr session, IntPtr uiParam, int flags, int reserved);

        /// <summary>A mail client answers: logging off from no session is harmless.</summary>
        public static bool CanSend
        {
            get
            {
                try
                {
                    MAPILogoff(IntPtr.Zero, IntPtr.Zero, 0, 0);
                    return true;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }

        /// <summary>Hands the message to the mail client, which lets the user check it before sending.</summary>
        public static bool Send(string body, string subject, string[] recipients)
        {
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            IntPtr recips = Marshal.AllocHGlobal(size * recipients.Length);
            try
            {
                for (int i = 0; i < recipients.Length; i++)
                {
                    MapiRecipDesc recipient = new MapiRecipDesc { RecipClass = MAPI_TO, Name = recipients[i], Address = "SMTP:" + recipients[i] };
                    Marshal.StructureToPtr(recipient, recips + i * size, false);
                }
                MapiMessage message = new MapiMessage { Subject = subject, NoteText = body, RecipCount = recipients.Length, Recips = recips };
                return SUCCESS_SUCCESS == MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                for (int i = 0; i < recipients.Length; i++)
                    Marshal.DestroyStructure(recips + i * size, typeof(MapiRecipDesc));
                Marshal.FreeHGlobal(recips);
            }
        }
    }
}
