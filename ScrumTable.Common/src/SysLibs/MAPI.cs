/*
 * Opens a new mail in the user's mail program through Simple MAPI. The error helper looks for the
 * log file below the local application data folder and passes it on. The send method marshals the
 * subject, text and an optional attachment into the native message layout, then calls
 * MAPISendMail. The attachment descriptor is held in unmanaged memory that is freed once the call
 * returns, whatever its result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ScrumTable.Common.SysLibs
{
    /// <summary>
    /// Opens a new mail in the user's mail program (Simple MAPI, Windows).
    /// </summary>
    public static class MAPI
    {
        /// <summary>
        /// These two flags are combined at the call, so the mail program may ask the user to log
        /// on, and it shows the message for editing instead of sending it at once.
        /// </summary>
        private const int MapiLogonUi = 0x00000001;
        private const int MapiDialog = 0x00000008;
        private const string ErrorSubject = "ScrumTable error";

        /// <summary>
        /// Opens a mail about an error of ScrumTable, with the program's log file attached, for
        /// the user to address and send.
        /// </summary>
        public static int SendErrorToScrumTable()
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScrumTable", "Logs", "ScrumTable.log");
            // Without a log file, the mail still opens, just with no attachment.
            return SendMail(ErrorSubject, string.Empty, File.Exists(logFile) ? logFile : null);
        }

        /// <summary>
        /// Opens a new mail with the given subject, text and attached file (or none); returns the
        /// MAPI result (0 for success).
        /// </summary>
        public static int SendMail(string subject, string text, string attachment)
        {
            MapiMessage message = new MapiMessage { Subject = subject, NoteText = text };
            IntPtr files = IntPtr.Zero;
            try
            {
                if (attachment != null)
                {
                    // A position of -1 tells MAPI not to place the attachment inside the note
                    // text.
                    MapiFileDesc file = new MapiFileDesc { Position = -1, PathName = attachment, FileName = Path.GetFileName(attachment) };
                    files = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
                    Marshal.StructureToPtr(file, files, false);
                    message.FileCount = 1;
                    message.Files = files;
                }
                // Zero session and window handles let MAPI use a temporary session with no parent
                // window.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MapiLogonUi | MapiDialog, 0);
            }
            finally
            {
                if (files != IntPtr.Zero)
                {
                    // DestroyStructure frees the ANSI strings that StructureToPtr allocated for
                    // the names, and FreeHGlobal then frees the block itself.
                    Marshal.DestroyStructure(files, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(files);
                }
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Sequential layout maps fields by position, so their order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationId;
            public int Flags;
            public IntPtr Originator;
            public int RecipientCount;
            public IntPtr Recipients;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }
    }
}
