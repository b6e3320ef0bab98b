using MelveVia.Migrate.Migration.Core;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MelveVia.Migrate.Common;
using Domino;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Native code wrapper.
    /// </summary>
    public class NotesNativeHelper
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Lotus.Notes.NotesNativeHelper");

        private static ushort TRUE = 1; // 1 (true)
        private static ushort FALSE = 0; // 0 (false)

        private static ushort DECRYPT_MODIFIED_DATE = 1;

        private static ushort NSFNoteIsSignedOrSealed_SEALED = 1;

        /// <summary>
        /// Passed by reference to NSFNoteDecrypt, so the field order and types must keep matching
        /// the native layout. Default() zeroes every field.
        /// </summary>
        public struct ENCRYPTION_KEY
        {
            public byte Byte1;
            public ushort Word1;

            public uint Dword1;
            public uint Dword2;

            public static ENCRYPTION_KEY Default()
            {
                ENCRYPTION_KEY key;
                key.Byte1 = 0;
                key.Dword1 = 0;
                key.Dword2 = 0;
                key.Word1 = 0;
                return key;
            }
        }

        private static uint NOTE_OPEN_RAW_MIME = 0x01000000;
        private static uint NOTE_OPEN_NOTUPDATED = 0x02000000;
        /// <summary>
        /// The note is opened with both raw MIME and "not updated" flags.
        /// </summary>
        private static uint NOTE_OPEN_FLAGS = NOTE_OPEN_RAW_MIME | NOTE_OPEN_NOTUPDATED;

        private static ushort NULLHANDLE = 0;
        private static ushort MESSAGE_CONTENT_ENCODING = 2;

        /// <summary>
        /// Reads the Notes program path from the registry and prepends it to the process path
        /// if it is not already there.
        /// </summary>
        /// <param name="originalEnvPath">original process path</param>
        /// <returns>Notes program path</returns>
        public static string InitNotesPath(ref string originalEnvPath)
        {
            string exportNotesINIPath = null;

            // Only this one registry subkey is read, and a missing key or Path value throws. The
            // program directory is put first on Path so nnotes.dll and its dependencies resolve
            // from it.
            global::Microsoft.Win32.RegistryKey rkExportNotes = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Lotus\Notes\8.5");
            if (rkExportNotes == null)
            {
                throw new NotesExporterException("Cannot read Registry");
            }

            exportNotesINIPath = (string)rkExportNotes.GetValue("Path");
            if (exportNotesINIPath == null)
            {
                throw new NotesExporterException("Cannot read Registry");
            }

             
            // originalEnvPath is never assigned here, so callers that restore it from this ref get
            // nothing back.
            string originalEnvPathTemp = Environment.GetEnvironmentVariable("Path");
            if (!originalEnvPathTemp.Contains(exportNotesINIPath))
            {
                Environment.SetEnvironmentVariable("Path", exportNotesINIPath + ";" + originalEnvPathTemp, EnvironmentVariableTarget.Process);
            }

            if (!exportNotesINIPath.EndsWith(Path.DirectorySeparatorChar))
                exportNotesINIPath += Path.DirectorySeparatorChar;

            return exportNotesINIPath;
        }

        private static uint idNotesReadTable;
        /// <summary>
        /// The table handle is kept in a static field, so the last successful call decides read
        /// state for every IsRead call afterwards. On failure the previous value stays in place.
        /// </summary>
        public static void InitUnreadTable(Configuration configuration, string adminName, string password, string db, string user)
        {
            ushort rc = 0;
            uint hDb = 0;
            string originalEnvPath = String.Empty;
            try
            {
                InitNotesPath(ref originalEnvPath);
                InitNotesNative(configuration, adminName, password);

                rc = NSFDbOpen(db, ref hDb);
                if (rc != FALSE)
                {
                    _logger.Warn("NSFDb Open failed {rc}", rc);
                    return;
                }
                // Only the part before the first ';' is used as the user name.
                int index = user.IndexOf(";");
                if (index != -1)
                    user = user.Substring(0, index);

                StringBuilder pszCommonName = new StringBuilder(255);
                ushort wCommonNameLength = 0;
                rc = DNCanonicalize(NULLHANDLE, null, user, pszCommonName, 255, ref wCommonNameLength);
                if (rc == FALSE)
                {
                    _logger.Debug("DN Canonicalized name of {user} from {pszCommonName}", user, pszCommonName);
                    user = pszCommonName.ToString();
                }
                else
                {
                    _logger.Warn("Cannot canonicalize Notes name {user}", user);
                }

                // The length is taken from the canonical name when canonicalization succeeded, and
                // from the raw name otherwise.
                rc = NSFDbGetUnreadNoteTable(hDb, user, (ushort)user.Length, false, ref idNotesReadTable);
                if (rc != FALSE)
                {
                    _logger.Warn("NSFDb Cannot Get Unread Note Table {rc}", rc);
                    return;
                }
            }
            finally
            {
                // The database is closed on every path, including the early returns above.
                if (hDb != NULLHANDLE)
                {
                    rc = NSFDbClose(hDb);
                    if (rc != FALSE)
                    {
                        _logger.Warn("NSFDb Cannot Get Unread Note Table {rc}", rc);
                    }
                }

                if (!string.IsNullOrEmpty(originalEnvPath))
                    Environment.SetEnvironmentVariable("Path", originalEnvPath, EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Initialises the Notes native code
        /// </summary>
        /// <param name="configuration">system configuration</param>
        /// <param name="adminName">notes admin login</param>
        /// <param name="password">notes admin password</param>
        public static void InitNotesNative(Configuration configuration, string adminName, string password)
        {
            string originalEnvPath = String.Empty;
            InitNotesPath(ref originalEnvPath);

      
            if (!File.Exists(configuration.NotesIdPath))
            {
                _logger.Warn("Notes id file not found {idPath}", configuration.NotesIdPath);
                throw new NotesExporterException("Notes id file not found");
            }

            // Initialise notes native code
            ushort rc = NotesInitExtended(0, string.Empty);

            if (rc != FALSE)
            {
                _logger.Warn("Cannot initialise Notes native code, err={ConvertStatus}", rc);
                throw new NotesExporterException(string.Format("Cannot initialise Notes native code, err={0}", rc));
            }


            rc = SECKFMSwitchToIDFile(configuration.NotesIdPath, password, adminName, 255, 0, IntPtr.Zero);
            if (rc != FALSE)
            {
                _logger.Warn("Cannot initialise Notes id {ConvertStatus}", rc);
                throw new NotesExporterException(string.Format("Cannot initialise Notes native code, err={0}", rc));
            }
        }

        /// <summary>
        /// With no table loaded, every note reports unread. A note id that is not valid hex reports
        /// read.
        /// </summary>
        public static bool IsRead(string noteId)
        {
            if (idNotesReadTable == 0)
            {
                return false;
            }

            uint uiNote;
            if (!uint.TryParse(noteId, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out uiNote))
                return true;

            // The table lists unread notes, so presence means unread and the result is inverted.
            bool bResult = (IDIsPresent(idNotesReadTable, uiNote));
            return !bResult;
        }

        /// <summary>
        /// Detects and converts cc:mail messages into MIME Notes message.
        /// </summary>
        /// <param name="noteId">Notes note id</param>
        /// <param name="nsf">Nsf document</param>
        /// <returns>bool</returns>
        public static bool ConvertToMIME(string noteId, NotesSession session, NotesDatabase nsf, uint hDb, string userId)
        {
            ushort rc = 0;
            uint hNote = NULLHANDLE;
            uint hCC = NULLHANDLE;

            // noteId must be hex. An invalid id throws here, before any handle is opened.
            uint uiNote = Convert.ToUInt32(noteId, 16);

            try
            {
                rc = NSFNoteOpenExt(hDb, uiNote, NOTE_OPEN_FLAGS, ref hNote);
                if (rc > FALSE)
                {
                    _logger.Warn("Cannot open note for processing {rc}, noteid = {noteId}, error = {rc}, note {noteId}", rc, noteId, rc, noteId);
                    return false;
                }

                ushort isSigned = 0;
                ushort isSealed = 0;
                rc = NSFNoteIsSignedOrSealed(hNote, ref isSigned, ref isSealed);
                if (rc != FALSE)
                {
                    _logger.Warn("Cannot determine if Note is signed or sealed {rc}, note={noteId}", rc, noteId);
                }

                // A sealed note is decrypted before its items are changed or converted. If
                // decryption fails, the method returns false and the note is left as it was.
                if (isSealed == NSFNoteIsSignedOrSealed_SEALED)
                {
                    NotesNativeHelper.ENCRYPTION_KEY encryptionKey = NotesNativeHelper.ENCRYPTION_KEY.Default();
                    rc = NSFNoteDecrypt(hNote, DECRYPT_MODIFIED_DATE, ref encryptionKey);
                    if (rc != FALSE)
                    {
                        _logger.Warn("Cannot decrypt Notes message {rc}, note={noteId}", rc, noteId);
                        return false;
                    }
                }

                // The return code is overwritten without being checked, so a missing item does not
                // stop conversion.
                rc = NSFItemDelete(hNote, "$IsCCMail", 12);

         
                // NoteHasMIME is true when either MIME check returns 0. Returning true here means
                // nothing needed converting.
                if (!NoteHasMIME(hNote))
                {
                    return true;
                }

                hCC = NULLHANDLE;
                rc = MMCreateConvControls(ref hCC);
                if (rc != 0)
                {
                    _logger.Warn("Failed to Create MIME Conversion Controls {rc}, note {noteId}", rc, noteId);
                }

                MMSetMessageContentEncoding(hCC, MESSAGE_CONTENT_ENCODING);
                // The note is saved only when conversion succeeded. The conversion controls are
                // destroyed either way.
                rc = MIMEConvertCDParts(hNote, FALSE, FALSE, hCC);
                if (rc == FALSE)
                {
                    rc = NSFNoteUpdate(hNote, TRUE);
                }
                else
                {
                    _logger.Warn("Failed to convert MIME parts of {noteId}, error {rc}", noteId, rc);
                }

                rc = MMDestroyConvControls(hCC);
                if (rc != FALSE)
                {
                    _logger.Warn("Failed destroy MIME Conversion Controls {rc}, note {noteId} ", rc, noteId);
                }


            }
            finally
            {
                // Close the note
                if (hNote != NULLHANDLE)
                {
                    rc = NSFNoteClose(hNote);
                    if (rc != FALSE)
                    {
                        _logger.Warn("Cannot close note {rc}, note {noteId}", rc, noteId);
                    }
                }
            }

            // True is also returned after a failed MIME conversion. Only open or decrypt failures
            // give false.
            return true;
        }

        /// <summary>
        /// Looks for the Mime Part in the note
        /// </summary>
        private static bool NoteHasMIME(uint hNote)
        {
            return (((NSFNoteHasMIMEPart(hNote) == FALSE)) || (NSFNoteHasMIME(hNote) == FALSE));
        }

        // Initialises the notes runtime
        [DllImport("nnotes.dll")]
        private static extern
            ushort SECKFMSwitchToIDFile(string IDFileName, string Password, string Username, ushort UserNameBufferLength, uint Flag, IntPtr IDFileDataHandle);

        [DllImport("nnotes.dll")]
        private static extern ushort NotesInitExtended(int argc, string argv);
                // opens a notes database (nsf)
        [DllImport("nnotes.dll")]
        public static extern ushort NSFDbOpen(string path, ref uint phDB);

        [DllImport("nnotes.dll")]
        public static extern ushort NSFDbClose(uint hDb);
        // opens a note in an nsf
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteOpenExt(uint hDb, uint nid, uint flags, ref uint hNote);
        // gets a table of opened notes
        [DllImport("nnotes.dll")]
        private static extern ushort NSFDbGetUnreadNoteTable(uint hDb, string user, ushort userLen, bool bRw, ref uint hIDNoteTable);

        //we can use the ID Table returned here 
        // to check if a particular note is read or not
        [DllImport("nnotes.dll")]
        private static extern bool IDIsPresent(uint hID, uint id);

        [DllImport("nnotes.dll")]
        private static extern ushort DNCanonicalize(uint hDN, string pszLanguage, string pszName, StringBuilder pszCommonName, ushort wInCommonNameLength, ref ushort wOutCommonNameLength);

        // closes a note
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteClose(uint hNote);

        // checks to see if the note has the MIMEPart field (set if mail text is composed as rich text
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteHasMIMEPart(uint hNote);

        // checks to see if the note has the MIME field (set if mail text is composed as MIME
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteHasMIME(uint hNote);

        // creates the pointer for control and conversion paths.
        [DllImport("nnotes.dll")]
        public static extern ushort MMCreateConvControls(ref uint phCC);

        [DllImport("nnotes.dll")]
        public static extern void MMSetMessageContentEncoding(uint hCC, ushort flag);

        // Do the conversion
        [DllImport("nnotes.dll")]
        public static extern ushort MIMEConvertCDParts(uint hNote, ushort bcanon, ushort bisMime, uint hCC);

        [DllImport("nnotes.dll")]
        public static extern ushort MMDestroyConvControls(uint hCC);

        // Update the note
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteUpdate(uint hNote, ushort flags);

        [DllImport("nnotes.dll")]
        public static extern ushort IDDestroyTable(uint hID);

        [DllImport("nnotes.dll")]
        public static extern ushort NSFItemDelete(uint hNote, string iname, ushort nlen);

        /// <summary>
        /// Return status of a note for sealed and signed flags
        /// </summary>
        /// <param name="hNote">Notes hande</param>
        /// <param name="isSigned">Signed value [0, 1]</param>
        /// <param name="isSealed">Sealed value [0, 1]</param>
        /// <returns></returns>
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteIsSignedOrSealed(uint hNote, ref ushort isSigned, ref ushort isSealed);

        /// <summary>
        /// Decrypts an encrypted Notes note.
        /// </summary>
        /// <param name="hNote">Notes handle</param>
        /// <param name="flags">Special flags</param>
        /// <param name="key">Reference to the encryption key used for the note decryption.</param>
        /// <returns></returns>
        [DllImport("nnotes.dll")]
        public static extern ushort NSFNoteDecrypt(uint hNote, ushort flags, ref ENCRYPTION_KEY key);
    }
}
