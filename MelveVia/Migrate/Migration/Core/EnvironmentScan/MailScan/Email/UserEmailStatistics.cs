/*
 * Read model of one user's email scan, filled from a saved EmailScanStatisticsEntity. It adds
 * derived values: the average size, folder counts by flag, and a status text. The entity
 * constructor fills neither the folder list nor the errors, so callers must set them separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email
{
    public class UserEmailStatistics
    {
        #region Fields

        public int UserLevelErrors;
        private IList<EmailScanFolder> _labelsOrFolders = new List<EmailScanFolder>();
        private List<String> _errors = new List<String>();

        #endregion Fields

        #region Constructor

        public UserEmailStatistics()
        {

        }

        /// <summary>
        /// Maps the entity's Id to ItemKey and its AttachmentsSize to TotalAttachmentSize.
        /// LabelsOrFolders and Errors stay empty lists, and UserLevelErrors stays 0.
        /// </summary>
        public UserEmailStatistics(EmailScanStatisticsEntity entity)
        {
            ItemKey = entity.Id;
            User = entity.UserId;
            TotalEmails = entity.TotalEmails;
            Archived = entity.Archived;
            Encrypted = entity.Encrypted;
            OldestItem = entity.OldestItem;
            NewestItem = entity.NewestItem;
            TotalSize = entity.TotalSize;
            MultipleLabelsOrFolders = entity.MultipleLabelsOrFolders;
            MailboxType = entity.MailboxType;
            HasArchiveMailbox = entity.HasArchiveMailbox;
            TotalAttachmentSize = entity.AttachmentsSize;
        }

        #endregion Constructor

        #region Properties

        public string ItemKey { get; set; }
        public string User { get; set; }
        public long TotalEmails { get; set; }
        public long Archived { get; set; }
        public long Encrypted { get; set; }
        /// <summary>
        /// OldestItem and NewestItem have no setter, so only a constructor can give them a value;
        /// after the parameterless one they stay null.
        /// </summary>
        public DateTime? OldestItem { get; }
        public DateTime? NewestItem { get; }
        public long TotalSize { get; set; }
        public long TotalAttachmentSize { get; set; }
        /// <summary>
        /// For 3000 bytes over 4 emails this gives 750.0. Zero emails gives 0.0 rather than
        /// dividing by zero.
        /// </summary>
        public double AverageSize => TotalEmails != 0 ? (double)TotalSize / TotalEmails : 0.0;
        public IList<EmailScanFolder> LabelsOrFolders { get => _labelsOrFolders; set => _labelsOrFolders = value; }
        public long MultipleLabelsOrFolders { get; set; }

        /// <summary>
        /// These counts walk the list on every read, so assigning null to LabelsOrFolders makes
        /// them throw.
        /// </summary>
        public long FoldersUnderInbox => LabelsOrFolders.LongCount(c => c.IsSubFolderOfInbox);

        public long ReservedLabelsOrFolders => LabelsOrFolders.LongCount(c => c.IsReserved);

        public long SharedLabelsOrFolders => LabelsOrFolders.LongCount(c => c.IsShared);

        public List<String> Errors { get => _errors; set => _errors = value; }

        /// <summary>
        /// Any error means Failed. The suffix Not Migratable is added when no emails were counted,
        /// so errors with 0 emails give "Failed | Not Migratable". With no errors, 0 emails gives
        /// "Not Migratable" and any other count gives "Supported".
        /// </summary>
        public string ScanStatus
        {
            get
            {
                if (Errors.Count > 0)
                {
                    if (TotalEmails > 0)
                    {
                        return "Failed";
                    }
                    return "Failed | Not Migratable";
                }

                if (TotalEmails > 0)
                {
                    return "Supported";
                }
                return "Not Migratable";
            }
        }

        public string MailboxType { get; set; }

        public bool HasArchiveMailbox { get; set; }

        #endregion Properties
    }
}
