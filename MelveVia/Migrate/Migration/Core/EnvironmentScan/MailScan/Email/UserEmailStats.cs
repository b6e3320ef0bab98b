/*
 * Holds one user's email counters for a scan item. The stat holders are created once in readonly
 * fields and are changed in place through their own members, never replaced. Folders and errors
 * use concurrent collections. Identity comes from the scanned item's key and export user name.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email
{
    public class UserEmailStats : IUserStats
    {
        #region Fields

        private readonly Guid _itemKey;
        private readonly string _user;
        private readonly LongStat _totalEmails = new LongStat();
        private readonly LongStat _archived = new LongStat();
        private readonly LongStat _encrypted = new LongStat();
        private readonly DateTimeStat _oldestItem = new DateTimeStat();
        private readonly DateTimeStat _newestItem = new DateTimeStat();
        private readonly LongStat _totalSize = new LongStat();
        /// <summary>
        /// Folders are dictionary keys, so two folders count as one entry only when EmailScanFolder
        /// treats them as equal. Each key carries its own LongStat.
        /// </summary>
        private readonly ConcurrentDictionary<EmailScanFolder, LongStat> _labelsOrFolders = new ConcurrentDictionary<EmailScanFolder, LongStat>();
        private readonly LongStat _multipleLabelsOrFolders = new LongStat();

        private readonly ConcurrentBag<String> _errors = new ConcurrentBag<String>();

        #endregion Fields

        #region Constructor

        public UserEmailStats(ItemToScan item)
        {
            _itemKey = item.ItemKey;
            _user = item.ExportUserName;
        }

        #endregion Constructor

        #region Properties

        public Guid ItemKey => _itemKey;

        public string User => _user;
        public LongStat TotalEmails => _totalEmails;
        public LongStat Archived => _archived;
        public LongStat Encrypted => _encrypted;
        public DateTimeStat OldestItem => _oldestItem;
        public DateTimeStat NewestItem => _newestItem;
        public LongStat TotalSize => _totalSize;
        /// <summary>
        /// The two values are read one after the other, so updates made between the reads can make
        /// the average mix different moments. Zero emails returns 0.0.
        /// </summary>
        public double AverageSize
        {
            get
            {
                var totalEmails = TotalEmails.Value;
                var totalSize = TotalSize.Value;
                return totalEmails != 0 ? (double)totalSize / totalEmails : 0.0;
            }
        }

        public ConcurrentDictionary<EmailScanFolder, LongStat> LabelsOrFolders => _labelsOrFolders;
        public LongStat MultipleLabelsOrFolders => _multipleLabelsOrFolders;


        /// <summary>
        /// Each read counts the dictionary keys with the given flag at that moment; nothing is
        /// cached.
        /// </summary>
        public long FoldersUnderInbox => LabelsOrFolders.LongCount(c => c.Key.IsSubFolderOfInbox);

        public long ReservedLabelsOrFolders => LabelsOrFolders.LongCount(c => c.Key.IsReserved);

        public long SharedLabelsOrFolders => LabelsOrFolders.LongCount(c => c.Key.IsShared);

        public ConcurrentBag<String> Errors => _errors;

        #endregion Properties
    }
}
