/*
 * Keeps a migration's running counts of exported and imported items, split by item kind and by
 * success or failure, plus two size totals, and writes each change to storage as it happens. Each
 * Increment method adds to its in-memory property and then passes the same delta, keyed by the
 * property's name, to the IDbAccess store through SaveItem. Totals and ratio strings are computed
 * when read and are marked so they are neither persisted nor serialized to JSON. Load refreshes
 * the properties from the stored record whose key is the empty Guid string, creating the data
 * access first if the object was built without one.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using StackExchange.Redis;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class TotalStatistics
    {
        /// <summary>
        /// Starts as the empty Guid string, the same key Load reads with, so every instance
        /// addresses one shared stored record unless Id is reassigned.
        /// </summary>
        private string _id = Guid.Empty.ToString();

        /// <summary>
        /// Read only by the configuring constructor and by Load when Load must create the data
        /// access; null for instances built with the parameterless constructor.
        /// </summary>
        private readonly Configuration _configuration;

        /// <summary>
        /// Target of every SaveItem and UpdateItem call; protected, so derived types can reach it.
        /// Null until the configuring constructor or Load assigns it.
        /// </summary>
        protected IDbAccess _dbAccess;

        /// <summary>
        /// Leaves both fields null; used where the object is only a value holder, such as the
        /// aggregate built in GetStatisticsFromRedis and Newtonsoft.Json deserialization of Redis
        /// entries.
        /// </summary>
        public TotalStatistics()
        {
        }

        public TotalStatistics(Configuration configuration, IDbAccess dbAccess = null)
        {
            _configuration = configuration;
            // An injected dbAccess takes precedence; otherwise the factory gets the configuration
            // and the runtime type, which for a derived class is the subclass rather than
            // TotalStatistics.
            _dbAccess = dbAccess ?? DbAccessFactory.Create(_configuration, GetType());
        }
        

        /// <summary>
        /// Marks Id as the primary key for the IDbAccess layer.
        /// </summary>
        [PrimaryKey(true, false, false)]
        public string Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Plain auto-properties: assigning one directly changes only memory, while the matching
        /// Increment method also persists the change.
        /// </summary>
        public int EmailExportSuccess { get; set; }
        public int AppointmentExportSuccess { get; set; }
        public int ContactExportSuccess { get; set; }
        public int GroupExportSuccess { get; set; }
        public int OtherExportSuccess { get; set; }
        public int DocumentExportSuccess { get; set; }

        public int EmailExportFailure { get; set; }
        public int AppointmentExportFailure { get; set; }
        public int ContactExportFailure { get; set; }
        public int GroupExportFailure { get; set; }

        public int GroupMemberExportSuccess { get; set; }
        public int GroupMemberExportFailure { get; set; }

        public int OtherExportFailure { get; set; }
        public int DocumentExportFailure { get; set; }
        /// <summary>
        /// Held as long, unlike the int item counters, and moved by the amount passed to
        /// IncrementSizeExported rather than by one.
        /// </summary>
        public long SizeExported { get; set; }
        public int EmailImportSuccess { get; set; }
        public int AppointmentImportSuccess { get; set; }
        public int ContactImportSuccess { get; set; }
        public int GroupImportSuccess { get; set; }
        public int GroupMemberImportSuccess { get; set; }
        public int GroupMemberImportFailure { get; set; }
        public int OtherImportSuccess { get; set; }
        public int DocumentImportSuccess { get; set; }
        public int EmailImportFailure { get; set; }
        public int AppointmentImportFailure { get; set; }
        public int ContactImportFailure { get; set; }
        public int GroupImportFailure { get; set; }
        public int OtherImportFailure { get; set; }
        public int DocumentImportFailure { get; set; }
        public long SizeImported { get; set; }

        public int TaskExportSuccess { get; set; }
        public int TaskExportFailure { get; set; }
        public int TaskImportSuccess { get; set; }
        public int TaskImportFailure { get; set; }

        public int NoteExportSuccess { get; set; }
        public int NoteExportFailure { get; set; }
        public int NoteImportSuccess { get; set; }
        public int NoteImportFailure { get; set; }

        public int ChatMessageExportSuccess { get; set; }
        public int ChatMessageExportFailure { get; set; }
        public int ChatMessageImportSuccess { get; set; }
        public int ChatMessageImportFailure { get; set; }
        public int SiteMetadataImportSuccess { get; set; }
        public int SiteMetadataImportFailure { get; set; }

        public int SiteMetadataExportSuccess { get; set; }
        public int SiteMetadataExportFailure { get; set; }

        /// <summary>
        /// Fraction of finished export items that succeeded, as a string with five decimals in the
        /// current culture's number format; 3 successes and 1 failure give a total of 4 and the
        /// string 0.75000. With no attempts the total is 0 and the result is 0.00000 instead of a
        /// division by zero.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public string ExportSuccessPercentage
        {
            get
            {
                double amount = 0;
                long total = TotalExportSuccess + TotalExportFailure;
                if (total > 0)
                {
                    amount = (double)TotalExportSuccess / total;
                }
                // Rounds to five places, so 1 success out of 3 gives 0.33333.
                return amount.ToString("0.00000");
            }
        }

        /// <summary>
        /// Uses the failure total over the same denominator, so together with
        /// ExportSuccessPercentage it adds up to 1 up to rounding, except when both counts are zero
        /// and both strings read 0.00000.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public string ExportFailurePercentage
        {
            get
            {
                double amount = 0;
                long total = TotalExportSuccess + TotalExportFailure;
                if (total > 0)
                {
                    amount = (double)TotalExportFailure / total;
                }
                return amount.ToString("0.00000");
            }
        }

        /// <summary>
        /// Import counterpart of ExportSuccessPercentage, over TotalImportSuccess and
        /// TotalImportFailure.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public string ImportSuccessPercentage
        {
            get
            {
                double amount = 0;
                long total = TotalImportSuccess + TotalImportFailure;
                if (total > 0)
                {
                    amount = (double)TotalImportSuccess / total;
                }
                return amount.ToString("0.00000");
            }
        }

        /// <summary>
        /// Import counterpart of ExportFailurePercentage; zero attempts also give 0.00000.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public string ImportFailurePercentage
        {
            get
            {
                double amount = 0;
                long total = TotalImportSuccess + TotalImportFailure;
                if (total > 0)
                {
                    amount = (double)TotalImportFailure / total;
                }
                return amount.ToString("0.00000");
            }
        }

        /// <summary>
        /// Sums the eleven export success counters and leaves out SizeExported. A new item kind has
        /// to be added here and in the three matching totals below, or the percentage strings
        /// ignore it.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public long TotalExportSuccess => EmailExportSuccess + AppointmentExportSuccess + ContactExportSuccess + GroupExportSuccess + DocumentExportSuccess + OtherExportSuccess + TaskExportSuccess + NoteExportSuccess + SiteMetadataExportSuccess + GroupMemberExportSuccess + ChatMessageExportSuccess;

        [NotPersistable]
        [JsonIgnore]
        public long TotalExportFailure => EmailExportFailure + AppointmentExportFailure + ContactExportFailure + GroupExportFailure + DocumentExportFailure + OtherExportFailure + TaskExportFailure + NoteExportFailure + SiteMetadataExportFailure + GroupMemberExportFailure + ChatMessageExportFailure;

        [NotPersistable]
        [JsonIgnore]
        public long TotalImportSuccess => EmailImportSuccess + AppointmentImportSuccess + ContactImportSuccess + GroupImportSuccess + DocumentImportSuccess + OtherImportSuccess + TaskImportSuccess + NoteImportSuccess + SiteMetadataImportSuccess + GroupMemberImportSuccess + ChatMessageImportSuccess;

        [NotPersistable]
        [JsonIgnore]
        public long TotalImportFailure => EmailImportFailure + AppointmentImportFailure + ContactImportFailure + GroupImportFailure + DocumentImportFailure + OtherImportFailure + TaskImportFailure + NoteImportFailure + SiteMetadataImportFailure + GroupMemberImportFailure + ChatMessageImportFailure;

        /// <summary>
        /// Sends a delta rather than the new total, under the property name. The caller has already
        /// changed the in-memory property, so if this write throws, memory is ahead of what was
        /// sent to the store.
        /// </summary>
        private void SaveItem(string field, long value)
        {
            _dbAccess.Increment(this, new Dictionary<string, long> {{field, value}});
        }

        /// <summary>
        /// Unlike SaveItem, sends a value rather than a delta and leaves the in-memory properties
        /// unchanged.
        /// </summary>
        public void UpdateItem(string field, object value)
        {
            _dbAccess.SaveSingleObject(this, field, value);
        }

        /// <summary>
        /// Each Increment method below follows this pattern: add one in memory, then persist a
        /// delta of one under nameof of the property, so renaming a property also renames the field
        /// key sent to the store.
        /// </summary>
        public void IncrementEmailExportSuccess()
        {
            EmailExportSuccess++;
            SaveItem(nameof(EmailExportSuccess), 1);
        }

        public void IncrementAppointmentExportSuccess()
        {
            AppointmentExportSuccess++;
            SaveItem(nameof(AppointmentExportSuccess), 1);
        }

        public void IncrementContactExportSuccess()
        {
            ContactExportSuccess++;
            SaveItem(nameof(ContactExportSuccess), 1);
        }

        public void IncrementGroupExportSuccess()
        {
            GroupExportSuccess++;
            SaveItem(nameof(GroupExportSuccess), 1);
        }

        public void IncrementGroupMemberExportSuccess()
        {
            GroupMemberExportSuccess++;
            SaveItem(nameof(GroupMemberExportSuccess), 1);
        }

        public void IncrementChatMessageExportSuccess()
        {
            ChatMessageExportSuccess++;
            SaveItem(nameof(ChatMessageExportSuccess), 1);
        }

        public void IncrementGroupMemberExportFailure()
        {
            GroupMemberExportFailure++;
            SaveItem(nameof(GroupMemberExportFailure), 1);
        }

        public void IncrementChatMessageExportFailure()
        {
            ChatMessageExportFailure++;
            SaveItem(nameof(ChatMessageExportFailure), 1);
        }

        public void IncrementGroupMemberImportSuccess()
        {
            GroupMemberImportSuccess++;
            SaveItem(nameof(GroupMemberImportSuccess), 1);
        }

        public void IncrementChatMessageImportSuccess()
        {
            ChatMessageImportSuccess++;
            SaveItem(nameof(ChatMessageImportSuccess), 1);
        }

        public void IncrementGroupMemberImportFailure()
        {
            GroupMemberImportFailure++;
            SaveItem(nameof(GroupMemberImportFailure), 1);
        }

        public void IncrementChatMessageImportFailure()
        {
            ChatMessageImportFailure++;
            SaveItem(nameof(ChatMessageImportFailure), 1);
        }

        public void IncrementOtherExportSuccess()
        {
            OtherExportSuccess++;
            SaveItem(nameof(OtherExportSuccess), 1);
        }

        public void IncrementDocumentExportSuccess()
        {
            DocumentExportSuccess++;
            SaveItem(nameof(DocumentExportSuccess), 1);
        }

        public void IncrementEmailExportFailure()
        {
            EmailExportFailure++;
            SaveItem(nameof(EmailExportFailure), 1);
        }

        public void IncrementAppointmentExportFailure()
        {
            AppointmentExportFailure++;
            SaveItem(nameof(AppointmentExportFailure), 1);
        }

        public void IncrementContactExportFailure()
        {
            ContactExportFailure++;
            SaveItem(nameof(ContactExportFailure), 1);
        }

        public void IncrementGroupExportFailure()
        {
            GroupExportFailure++;
            SaveItem(nameof(GroupExportFailure), 1);
        }

        public void IncrementOtherExportFailure()
        {
            OtherExportFailure++;
            SaveItem(nameof(OtherExportFailure), 1);
        }

        public void IncrementDocumentExportFailure()
        {
            DocumentExportFailure++;
            SaveItem(nameof(DocumentExportFailure), 1);
        }

        public void IncrementEmailImportSuccess()
        {
            EmailImportSuccess++;
            SaveItem(nameof(EmailImportSuccess), 1);
        }

        public void IncrementAppointmentImportSuccess()
        {
            AppointmentImportSuccess++;
            SaveItem(nameof(AppointmentImportSuccess), 1);
        }

        public void IncrementContactImportSuccess()
        {
            ContactImportSuccess++;
            SaveItem(nameof(ContactImportSuccess), 1);
        }

        public void IncrementGroupImportSuccess()
        {
            GroupImportSuccess++;
            SaveItem(nameof(GroupImportSuccess), 1);
        }

        public void IncrementOtherImportSuccess()
        {
            OtherImportSuccess++;
            SaveItem(nameof(OtherImportSuccess), 1);
        }

        public void IncrementDocumentImportSuccess()
        {
            DocumentImportSuccess++;
            SaveItem(nameof(DocumentImportSuccess), 1);
        }

        public void IncrementEmailImportFailure()
        {
            EmailImportFailure++;
            SaveItem(nameof(EmailImportFailure), 1);
        }

        public void IncrementAppointmentImportFailure()
        {
            AppointmentImportFailure++;
            SaveItem(nameof(AppointmentImportFailure), 1);
        }

        public void IncrementContactImportFailure()
        {
            ContactImportFailure++;
            SaveItem(nameof(ContactImportFailure), 1);
        }

        public void IncrementGroupImportFailure()
        {
            GroupImportFailure++;
            SaveItem(nameof(GroupImportFailure), 1);
        }

        public void IncrementOtherImportFailure()
        {
            OtherImportFailure++;
            SaveItem(nameof(OtherImportFailure), 1);
        }

        public void IncrementDocumentImportFailure()
        {
            DocumentImportFailure++;
            SaveItem(nameof(DocumentImportFailure), 1);
        }

        public void IncrementTaskExportSuccess()
        {
            TaskExportSuccess++;
            SaveItem(nameof(TaskExportSuccess), 1);
        }

        public void IncrementTaskExportFailure()
        {
            TaskExportFailure++;
            SaveItem(nameof(TaskExportFailure), 1);
        }

        public void IncrementTaskImportSuccess()
        {
            TaskImportSuccess++;
            SaveItem(nameof(TaskImportSuccess), 1);
        }

        public void IncrementTaskImportFailure()
        {
            TaskImportFailure++;
            SaveItem(nameof(TaskImportFailure), 1);
        }

        public void IncrementNoteExportSuccess()
        {
            NoteExportSuccess++;
            SaveItem(nameof(NoteExportSuccess), 1);
        }

        public void IncrementNoteExportFailure()
        {
            NoteExportFailure++;
            SaveItem(nameof(NoteExportFailure), 1);
        }

        public void IncrementNoteImportSuccess()
        {
            NoteImportSuccess++;
            SaveItem(nameof(NoteImportSuccess), 1);
        }

        public void IncrementNoteImportFailure()
        {
            NoteImportFailure++;
            SaveItem(nameof(NoteImportFailure), 1);
        }

        /// <summary>
        /// Adds amount, which may be any long including zero or a negative, and persists the same
        /// delta; 2048 then 1024 leave SizeExported at 3072 after two writes, of 2048 and of 1024.
        /// </summary>
        public void IncrementSizeExported(long amount)
        {
            SizeExported += amount;
            SaveItem(nameof(SizeExported), amount);
        }

        /// <summary>
        /// Import counterpart of IncrementSizeExported with the same delta behaviour.
        /// </summary>
        public void IncrementSizeImported(long amount)
        {
            SizeImported += amount;
            SaveItem(nameof(SizeImported), amount);
        }

        public void IncrementSiteMetadataImportSuccess()
        {
            SiteMetadataImportSuccess++;
            SaveItem(nameof(SiteMetadataImportSuccess), 1);
        }

        public void IncrementSiteMetadataImportFailure()
        {
            SiteMetadataImportFailure++;
            SaveItem(nameof(SiteMetadataImportFailure), 1);
        }

        public void IncrementSiteMetadataExportSuccess()
        {
            SiteMetadataExportSuccess++;
            SaveItem(nameof(SiteMetadataExportSuccess), 1);
        }

        public void IncrementSiteMetadataExportFailure()
        {
            SiteMetadataExportFailure++;
            SaveItem(nameof(SiteMetadataExportFailure), 1);
        }

        /// <summary>
        /// Fills this object from the stored record keyed by the empty Guid string rather than by
        /// Id, so reassigning Id does not change what is loaded.
        /// </summary>
        public void Load()
        {
            // Lazily creates the data access the same way the configuring constructor does when
            // none was injected.
            if (_dbAccess == null)
            {
                _dbAccess = DbAccessFactory.Create(_configuration, GetType());
            }

            _dbAccess.Load(this, Guid.Empty.ToString());
        }
    }
}
