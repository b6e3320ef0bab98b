/*
 * Settings for scanning one user's mailbox or archive: export and import users, source and target
 * types, and which content kinds to scan.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class ItemToScan
    {
        /// <summary>
        /// Each new instance draws a fresh random key, so two items built from the same values
        /// still have different keys.
        /// </summary>
        public Guid ItemKey { get; set; } = Guid.NewGuid();

        public string Folder { get; set; }

        public string ExportUserName { get; set; }

        public string ImportUserName { get; set; }

        public string ImportType { get; set; }

        public string ExportType { get; set; }

        public string ArchivePath { get; set; }

        public string Password { get; set; }

        public bool ScanEmails { get; set; }

        public bool ScanCalendar { get; set; }

        public bool ScanTasks { get; set; }

        public bool ScanContacts { get; set; }

        public bool ScanNotes { get; set; }

        public bool ScanFiles { get; set; }

        /// <summary>
        /// Display text is only the export user name, and it is null when that name is unset.
        /// </summary>
        public override string ToString()
        {
            return ExportUserName;
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string MailboxType { get; set; } = string.Empty;

        public bool HasArchiveMailbox { get; set; } = false;
    }
}
