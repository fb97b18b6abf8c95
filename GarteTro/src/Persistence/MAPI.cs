/*
 * Collects file paths and opens the mail client's compose dialog with them attached. SendMailPopup
 * writes one MapiFileDesc per path into an unmanaged array and points the message at it. It then
 * calls MAPISendMail and frees the array whatever the outcome. Paths stay in the list after a
 * send, so a second call attaches them again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GarteTro.Persistence
{
    /// <summary>
    /// Opens the default mail client's compose window through Simple MAPI (MAPISendMail in
    /// MAPI32.DLL), with the added files attached.
    /// </summary>
    public class MAPI
    {
        /// <summary>
        /// Logon UI lets MAPI prompt for a profile, and dialog makes it open the compose window
        /// instead of sending straight away.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        private readonly List<string> mAttachments = new List<string>();

        /// <summary>
        /// Field order and types must match the native MapiMessage layout. As a class, it is passed
        /// to MAPISendMail as a pointer to the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            /// <summary>
            /// A position of -1 tells MAPI not to place the attachment inside the body text.
            /// </summary>
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        public void AddAttachment(string path)
        {
            mAttachments.Add(path);
        }

        /// <summary>
        /// Returns MAPI's result code: 0 when the mail was sent or handed to the client.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            MapiMessage message = new MapiMessage { subject = subject, noteText = body };
            int descSize = Marshal.SizeOf(typeof(MapiFileDesc));
            // The descriptors lie back to back in one block; three attachments take 3 × descSize
            // bytes. With none, files stays IntPtr.Zero and fileCount is 0.
            IntPtr files = mAttachments.Count > 0 ? Marshal.AllocHGlobal(descSize * mAttachments.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < mAttachments.Count; i++)
                {
                    MapiFileDesc desc = new MapiFileDesc { path = mAttachments[i], name = System.IO.Path.GetFileName(mAttachments[i]) };
                    // fDeleteOld is false because the block is freshly allocated and holds nothing
                    // to free.
                    Marshal.StructureToPtr(desc, files + i * descSize, false);
                }
                message.fileCount = mAttachments.Count;
                message.files = files;
                // No session and no parent window; the call blocks until the dialog is dealt with.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                for (int i = 0; i < mAttachments.Count; i++)
                {
                    // This frees the ANSI strings that StructureToPtr allocated for path and name,
                    // before the block itself is freed.
                    Marshal.DestroyStructure(files + i * descSize, typeof(MapiFileDesc));
                }
                if (files != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(files);
                }
            }
        }
    }
}
