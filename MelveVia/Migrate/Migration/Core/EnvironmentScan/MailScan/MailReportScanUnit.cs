/*
 * Flat report row for one mail scan entry. Counts are Int64, while dates and sizes are kept as
 * ready-made strings, so whoever fills the row chooses their format. Every property is a plain get
 * and set over a private field, with no checks. A new row holds null strings, zero counts and
 * false.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public class MailReportScanUnit
    {

        private String _name;
        private Int64 _totalEmails;
        private Int64 _totalArchived;
        private Int64 _totalEncrypted;
        /// <summary>
        /// Dates are text here, so they are not parsed or compared; an empty date stays null unless
        /// the filler sets it.
        /// </summary>
        private String _oldestItem;
        private String _newestItem;
        /// <summary>
        /// Sizes, including the average, are strings, unlike the numeric long and double values in
        /// the user statistics classes.
        /// </summary>
        private String _totalSize;
        private String _totalAttachmentSizes;
        private String _averageSize;
        /// <summary>
        /// Here LabelsOrFolders is a count, not the folder collection held by the user statistics
        /// classes.
        /// </summary>
        private Int64 _labelsOrFolders;
        private Int64 _reservedLabelsOrFolders;
        private Int64 _sharedLabelsOrFolders;
        private Int64 _multipleLabelsOrFolders;
        private Int64 _foldersUnderInbox;
        private String _mailboxType;
        private Boolean _hasArchiveMailbox;

        public MailReportScanUnit()
        {

        }

        public String Name { get => _name; set => _name = value; }
        public Int64 TotalEmails { get => _totalEmails; set => _totalEmails = value; }
        public Int64 TotalArchived { get => _totalArchived; set => _totalArchived = value; }
        public Int64 TotalEncrypted { get => _totalEncrypted; set => _totalEncrypted = value; }
        public String OldestItem { get => _oldestItem; set => _oldestItem = value; }
        public String NewestItem { get => _newestItem; set => _newestItem = value; }
        public String TotalSize { get => _totalSize; set => _totalSize = value; }
        /// <summary>
        /// The property name is singular, but its backing field is _totalAttachmentSizes.
        /// </summary>
        public String TotalAttachmentSize { get => _totalAttachmentSizes; set => _totalAttachmentSizes = value; }
        public String AverageSize { get => _averageSize; set => _averageSize = value; }
        public Int64 LabelsOrFolders { get => _labelsOrFolders; set => _labelsOrFolders = value; }
        public Int64 ReservedLabelsOrFolders { get => _reservedLabelsOrFolders; set => _reservedLabelsOrFolders = value; }
        public Int64 SharedLabelsOrFolders { get => _sharedLabelsOrFolders; set => _sharedLabelsOrFolders = value; }
        public Int64 MultipleLabelsOrFolders { get => _multipleLabelsOrFolders; set => _multipleLabelsOrFolders = value; }
        public Int64 FoldersUnderInbox { get => _foldersUnderInbox; set => _foldersUnderInbox = value; }
        public String MailboxType { get => _mailboxType; set => _mailboxType = value; }
        public Boolean HasArchiveMailbox { get => _hasArchiveMailbox; set => _hasArchiveMailbox = value; }
    }
}
