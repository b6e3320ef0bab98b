/*
 * Packs the message, folder and file-path identifiers of a failed PST item into a string
 * dictionary and reads them back. CreateFailedMailItemDictionary writes the three keys named in
 * PSTIDs; GetFailedMailItem needs all three, while GetFailedFolderItem needs only the folder key,
 * so a mail entry can also be read as a folder failure.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public static class PSTFailedItemHelper
    {
        public struct PSTIDs
        {
            public const string FOLDER_ID = "FolderID";
            public const string MESSAGE_ID = "MessageID";
            public const string FILE_PATH = "FilePath";
        }

        /// <summary>
        /// All outputs are set to null first, so whenever the method returns false they are all
        /// null.
        /// </summary>
        public static bool GetFailedMailItem(Dictionary<string, string> keyValuePairs, out string messageId, out string folderId, out string filePath)
        {
            messageId = null;
            folderId = null;
            filePath = null;

            // Null and empty both fail here: for null, ?. yields null, ! keeps it null and ??
            // turns it into true.
            if (!keyValuePairs?.Any() ?? true)
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.MESSAGE_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FOLDER_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FILE_PATH))
            {
                return false;
            }

            // Values come back as stored, null ones included; keys are matched with the
            // dictionary's own comparer.
            messageId = keyValuePairs[PSTIDs.MESSAGE_ID];
            folderId = keyValuePairs[PSTIDs.FOLDER_ID];
            filePath = keyValuePairs[PSTIDs.FILE_PATH];

            return true;
        }

        /// <summary>
        /// The keys are always present, so a null argument becomes a null value rather than a
        /// missing key.
        /// </summary>
        public static Dictionary<string, string> CreateFailedMailItemDictionary(string mailId, string folderId, string filePath)
        {
            return new Dictionary<string, string>
            {
                { PSTIDs.MESSAGE_ID, mailId},
                { PSTIDs.FOLDER_ID, folderId},
                { PSTIDs.FILE_PATH, filePath},
            };
        }

        /// <summary>
        /// Same checks as GetFailedMailItem but only for the folder key; other keys are ignored.
        /// </summary>
        public static bool GetFailedFolderItem(Dictionary<string, string> keyValuePairs, out string folderId)
        {
            folderId = null;

            if (!keyValuePairs?.Any() ?? true)
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(PSTIDs.FOLDER_ID))
            {
                return false;
            }

            folderId = keyValuePairs[PSTIDs.FOLDER_ID];

            return true;
        }
    }
}
