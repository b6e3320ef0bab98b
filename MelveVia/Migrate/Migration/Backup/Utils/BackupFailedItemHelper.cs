/*
 * Creates and reads the one-entry dictionaries that tag failed-item records with a backup item id,
 * using a separate key for mail, document, calendar and contact. The Create methods write the tag
 * when a retry record is made, and the Get methods read it back when failed items are loaded, as
 * the mail exporter does with CreateMailDictionary and GetMailId. Each Get looks only at its own
 * key, so a dictionary tagged for one kind never yields an id for another kind.
 */
namespace MelveVia.Migrate.Migration.Backup.Utils
{
    public static class BackupFailedItemHelper
    {
        /// <summary>
        /// These strings are the dictionary keys themselves, so changing one stops stored
        /// failed-item records from matching on read.
        /// </summary>
        public const string BACKUP_MAIL_ID = "BackupMailId";
        public const string BACKUP_DOCUMENT_ID = "BackupDocumentId";
        public const string BACKUP_CALENDAR_ID = "BackupCalendarId";
        public const string BACKUP_CONTACT_ID = "BackupContactId";

        public static Dictionary<string, string> CreateDocumentDictionary(string documentId) => new() {
            { BACKUP_DOCUMENT_ID, documentId }
        };

        public static Dictionary<string, string> CreateMailDictionary(string mailId) => new() {
            { BACKUP_MAIL_ID, mailId }
        };

        public static Dictionary<string, string> CreateCalendarDictionary(string calendarId) => new() {
            { BACKUP_CALENDAR_ID, calendarId }
        };

        public static Dictionary<string, string> CreateContactDictionary(string calendarId) => new() {
            { BACKUP_CONTACT_ID, calendarId }
        };

        /// <summary>
        /// Returns false with a null id for a null or empty dictionary. Otherwise it returns the
        /// result of TryGetValue, which gives false and a null id when the key is missing.
        /// </summary>
        public static bool GetDocumentId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;
            if (keyValuePairs == null ||
                !keyValuePairs.Any())
            {
                return false;
            }
            return keyValuePairs.TryGetValue(BACKUP_DOCUMENT_ID, out id);
        }
        public static bool GetMailId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;
            if (keyValuePairs == null ||
                !keyValuePairs.Any())
            {
                return false;
            }
            return keyValuePairs.TryGetValue(BACKUP_MAIL_ID, out id);
        }
        public static bool GetCalendarId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;
            if (keyValuePairs == null ||
                !keyValuePairs.Any())
            {
                return false;
            }
            return keyValuePairs.TryGetValue(BACKUP_CALENDAR_ID, out id);
        }
        public static bool GetContactId(Dictionary<string, string> keyValuePairs, out string id)
        {
            id = null;
            if (keyValuePairs == null ||
                !keyValuePairs.Any())
            {
                return false;
            }
            return keyValuePairs.TryGetValue(BACKUP_CONTACT_ID, out id);
        }

    }
}
