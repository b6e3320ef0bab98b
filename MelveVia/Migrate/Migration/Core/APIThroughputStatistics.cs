/*
 * Keeps per-user counts of export and import calls by item kind, with start, end and duration
 * strings for each direction, and stores them through an IDbAccess as JSON on an
 * APIThroughputStatisticsEntity row keyed by user id. Status text and state sit on the entity
 * itself and are saved as separate fields. While _update is true, each setter re-serialises the
 * whole object and saves the JSON field. Load turns _update off while it restores values, so
 * restoring them writes nothing back. StateChanged fires when either state changes, and Clone
 * gives the copy its own entity.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Common;
using NLog;


namespace MelveVia.Migrate.Migration.Core
{
    [Serializable]
    public class APIThroughputStatistics : IAPIThroughputStatistics, ICloneable
    {
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Raised through OnStateChanged only when ImportState or ExportState actually changes
        /// value; the handler receives this instance.
        /// </summary>
        public event ThroughputStateChange StateChanged;
        /// <summary>
        /// Per-kind call counters, each exposed through a property whose setter saves the whole set
        /// as JSON; the twelve in each direction add up in TotalExportCalls and TotalImportCalls.
        /// </summary>
        private int _emailExportCalls = 0;
        private int _appointmentExportCalls = 0;
        private int _contactExportCalls = 0;
        private int _groupExportCalls = 0;
        private int _groupMemberExportCalls = 0;
        private int _taskExportCalls = 0;
        private int _folderExportCalls = 0;
        private int _otherExportCalls = 0;
        private int _documentExportCalls = 0;
        private int _chatMessageExportCalls = 0;
        private int _noteExportCalls = 0;
        private int _emailImportCalls = 0;
        private int _appointmentImportCalls = 0;
        private int _contactImportCalls = 0;
        private int _groupImportCalls = 0;
        private int _groupMemberImportCalls = 0;
        private int _taskImportCalls = 0;
        private int _folderImportCalls = 0;
        private int _noteImportCalls = 0;
        private int _otherImportCalls = 0;
        private int _documentImportCalls = 0;
        private int _chatMessageImportCalls = 0;
        private int _siteMetadataImportCalls = 0;
        private int _siteMetadataExportCalls = 0;
        /// <summary>
        /// Start, end and duration strings for each direction are stored as given; nothing here
        /// parses them, and they reach storage only inside JSONContent.
        /// </summary>
        private string _exportStartTime = string.Empty;
        private string _exportEndTime = string.Empty;
        private string _exportDuration = string.Empty;
        private string _importStartTime = string.Empty;
        private string _importEndTime = string.Empty;
        private string _importDuration = string.Empty;
        private string _slaveId = string.Empty;
        /// <summary>
        /// Null when built with the parameterless constructor or with createDbAccessors false.
        /// UpdateJson, UpdateUserId, the UpdateStatus helpers and CountUsersInState then skip
        /// storage, while Load and Delete use it without a check.
        /// </summary>
        protected IDbAccess _dbAccess;
        /// <summary>
        /// Gate for write-through: when true, most setters call UpdateJson at once. Load clears it
        /// while restoring values and sets it back in a finally block, so even a failed load leaves
        /// writes enabled.
        /// </summary>
        private bool _update = true;
        
        /// <summary>
        /// The stored row; status, state and user id live only here, and the counters reach it only
        /// as JSONContent.
        /// </summary>
        private APIThroughputStatisticsEntity _throughputStatisticsEntry = new APIThroughputStatisticsEntity();

        public APIThroughputStatistics()
        {
            // System.Text.Json uses this constructor in DeserialiseAdditionalData; with _update
            // false and no _dbAccess, the setters it calls while filling the temporary object save
            // nothing.
            this._update = false;
        }

        /// <summary>
        /// Creates a storage accessor for the entity type and loads the row for userId straight
        /// away, so the counters start from stored values, or a fresh row is saved.
        /// </summary>
        public APIThroughputStatistics(string userId, Configuration configuration, bool forceNonLocal)
        {
            this._dbAccess = DbAccessFactory.Create(configuration, this._throughputStatisticsEntry.GetType(), userId, true, forceNonLocal,
                false);
            this.Load(userId, true);
        }

        /// <summary>
        /// Leaves the entity unloaded and _update true, so setters write through at once, before
        /// any Load has set UserId. In the position where the other constructor passes
        /// forceNonLocal, this one passes the negation of configuration.SlaveSide.
        /// </summary>
        public APIThroughputStatistics(Configuration configuration, bool createDbAccessors = true)
        {
            if (createDbAccessors)
            {
                this._dbAccess = DbAccessFactory.Create(configuration, this._throughputStatisticsEntry.GetType(), null, true, !configuration.SlaveSide, false);
            }
        }

        /// <summary>
        /// Plain auto-property with no write-through; it is included in the serialised JSON, but
        /// DeserialiseAdditionalData does not copy it back.
        /// </summary>
        public long SizeImported { get; set; }
        
        private static readonly Logger Logger = LogManager.GetLogger(el.azs(266285794));

        /// <summary>
        /// Returns the live entity object, so callers that change it change this instance's stored
        /// state directly.
        /// </summary>
        [JsonIgnore]
        public APIThroughputStatisticsEntity APIThroughputStatisticsEntry
        {
            get
            {
                return this._throughputStatisticsEntry;
            }
        }

        /// <summary>
        /// Sums the twelve export counters. For example, EmailExportCalls 5 and FolderExportCalls 2
        /// with the rest at zero gives 7. JsonIgnore keeps this derived value out of JSONContent.
        /// </summary>
        [JsonIgnore]
        public int TotalExportCalls
        {
            get
            {
                return this._emailExportCalls + this._appointmentExportCalls + this._contactExportCalls +
                       this._groupExportCalls + this._groupMemberExportCalls + this._taskExportCalls +
                       this._noteExportCalls + this._otherExportCalls + this._documentExportCalls +
                       this._chatMessageExportCalls + this._siteMetadataExportCalls +
                       this._folderExportCalls;
            }
        }

        /// <summary>
        /// Same sum over the twelve import counters; HasItemResults reads both totals.
        /// </summary>
        [JsonIgnore]
        public int TotalImportCalls
        {
            get
            {
                return this._emailImportCalls + this._appointmentImportCalls + this._contactImportCalls +
                       this._groupImportCalls + this._groupMemberImportCalls + this._taskImportCalls +
                       this._noteImportCalls + this._otherImportCalls + this._documentImportCalls +
                       this._chatMessageImportCalls + this._siteMetadataImportCalls +
                       this._folderImportCalls;
            }
        }

        /// <summary>
        /// The setter passes the value through RemoveNullChars before storing it on the entity.
        /// JsonIgnore keeps the status itself out of the JSON that UpdateJson saves; UpdateStatus
        /// is the method that saves status and state fields directly.
        /// </summary>
        [JsonIgnore]
        public string ImportStatus
        {
            get
            {
                return this._throughputStatisticsEntry.ImportStatus;
            }

            set
            {
                this._throughputStatisticsEntry.ImportStatus = RemoveNullChars(value);
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        /// <summary>
        /// Export counterpart of ImportStatus, with the same cleaning and write-through.
        /// </summary>
        [JsonIgnore]
        public string ExportStatus
        {
            get
            {
                return this._throughputStatisticsEntry.ExportStatus;
            }

            set
            {
                this._throughputStatisticsEntry.ExportStatus = RemoveNullChars(value);
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }


        /// <summary>
        /// Every counter property follows this pattern: the setter stores the value and, when
        /// _update is true, re-serialises all data and saves JSONContent. Incrementing with ++
        /// therefore costs one save per increment.
        /// </summary>
        public int EmailExportCalls
        {
            get
            {
                return this._emailExportCalls;
            }

            set
            {
                this._emailExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int FolderExportCalls
        {
            get
            {
                return this._folderExportCalls;
            }

            set
            {
                this._folderExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int FolderImportCalls
        {
            get
            {
                return this._folderImportCalls;
            }

            set
            {
                this._folderImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int AppointmentExportCalls
        {
            get
            {
                return this._appointmentExportCalls;
            }

            set
            {
                this._appointmentExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int OtherExportCalls
        {
            get
            {
                return this._otherExportCalls;
            }

            set
            {
                this._otherExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int SiteMetadataExportCalls
        {
            get
            {
                return this._siteMetadataExportCalls;
            }

            set
            {
                this._siteMetadataExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int DocumentExportCalls
        {
            get
            {
                return this._documentExportCalls;
            }

            set
            {
                this._documentExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int ChatMessageExportCalls
        {
            get
            {
                return this._chatMessageExportCalls;
            }

            set
            {
                this._chatMessageExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int ContactExportCalls
        {
            get
            {
                return this._contactExportCalls;
            }

            set
            {
                this._contactExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int EmailImportCalls
        {
            get
            {
                return this._emailImportCalls;
            }

            set
            {
                this._emailImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int AppointmentImportCalls
        {
            get
            {
                return this._appointmentImportCalls;
            }

            set
            {
                this._appointmentImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int TaskExportCalls
        {
            get
            {
                return this._taskExportCalls;
            }

            set
            {
                this._taskExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int TaskImportCalls
        {
            get
            {
                return this._taskImportCalls;
            }

            set
            {
                this._taskImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int NoteExportCalls
        {
            get
            {
                return this._noteExportCalls;
            }

            set
            {
                this._noteExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int NoteImportCalls
        {
            get
            {
                return this._noteImportCalls;
            }

            set
            {
                this._noteImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int OtherImportCalls
        {
            get
            {
                return this._otherImportCalls;
            }

            set
            {
                this._otherImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int DocumentImportCalls
        {
            get
            {
                return this._documentImportCalls;
            }

            set
            {
                this._documentImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int ChatMessageImportCalls
        {
            get
            {
                return this._chatMessageImportCalls;
            }

            set
            {
                this._chatMessageImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int ContactImportCalls
        {
            get
            {
                return this._contactImportCalls;
            }

            set
            {
                this._contactImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int GroupExportCalls
        {
            get
            {
                return this._groupExportCalls;
            }

            set
            {
                this._groupExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int GroupImportCalls
        {
            get
            {
                return this._groupImportCalls;
            }

            set
            {
                this._groupImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int GroupMemberExportCalls
        {
            get
            {
                return this._groupMemberExportCalls;
            }

            set
            {
                this._groupMemberExportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int GroupMemberImportCalls
        {
            get
            {
                return this._groupMemberImportCalls;
            }

            set
            {
                this._groupMemberImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public int SiteMetadataImportCalls
        {
            get
            {
                return this._siteMetadataImportCalls;
            }

            set
            {
                this._siteMetadataImportCalls = value;
                if (this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        /// <summary>
        /// Time setters differ from counter setters: assigning null stores null but skips the save,
        /// so the earlier JSON stays in storage until another setter writes.
        /// </summary>
        public string ExportStartTime
        {
            get
            {
                return this._exportStartTime;
            }

            set
            {
                this._exportStartTime = value;
                if (this._exportStartTime != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public string ExportEndTime
        {
            get
            {
                return this._exportEndTime;
            }

            set
            {
                this._exportEndTime = value;
                if (this._exportEndTime != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public string ExportDuration
        {
            get
            {
                return this._exportDuration;
            }

            set
            {
                this._exportDuration = value;
                if (this._exportDuration != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public string ImportStartTime
        {
            get
            {
                return this._importStartTime;
            }

            set
            {
                this._importStartTime = value;
                if (this._importStartTime != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public string ImportEndTime
        {
            get
            {
                return this._importEndTime;
            }

            set
            {
                this._importEndTime = value;
                if (this._importEndTime != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }

        public string ImportDuration
        {
            get
            {
                return this._importDuration;
            }

            set
            {
                this._importDuration = value;
                if (this._importDuration != null && this._update)
                {
                    this.UpdateJson();
                }
            }
        }
        
        /// <summary>
        /// Backed by the entity, not the JSON. Assigning the current value does nothing, and the
        /// setter itself never saves; the state reaches storage through UpdateStatus.
        /// </summary>
        [AllowNull(true)]
        [JsonIgnore]
        public APIThroughputState ImportState
        {
            get
            {
                return this._throughputStatisticsEntry.ImportState;
            }
            set
            {
                if (this._throughputStatisticsEntry.ImportState != value)
                {
                    this._throughputStatisticsEntry.ImportState = value;
                    this.OnStateChanged();
                }
            }
        }

        /// <summary>
        /// Export counterpart of ImportState, with the same change check.
        /// </summary>
        [AllowNull(true)]
        [JsonIgnore]
        public APIThroughputState ExportState
        {
            get
            {
                return this._throughputStatisticsEntry.ExportState;
            }
            set
            {
                if (this._throughputStatisticsEntry.ExportState != value)
                {
                    this._throughputStatisticsEntry.ExportState = value;
                    this.OnStateChanged();
                }
            }
        }

        /// <summary>
        /// Saved to JSON only when set to a non-empty value; clearing it changes memory but
        /// triggers no save.
        /// </summary>
        [AllowNull(true)]
        public string SlaveId
        {
            get
            {
                return this._slaveId;
            }
            set
            {
                this._slaveId = value;
                if (this._update && !string.IsNullOrEmpty(this._slaveId))
                {
                    this.UpdateJson();
                }
            }
        }


        /// <summary>
        /// Read-only here; Load assigns it on the entity before loading, and UpdateUserId saves it.
        /// </summary>
        [JsonIgnore]
        public string UserId
        {
            get
            {
                return this._throughputStatisticsEntry.UserId;
            }
        }
        /// <summary>
        /// Sets the key, then loads the row. When no row exists it saves the fresh entity, whose
        /// JSONContent is empty, so nothing is deserialised. With stored JSON and
        /// deserialiseAdditionalData true, the counters and times are restored. Requires a non-null
        /// _dbAccess.
        /// </summary>
        public void Load(string userId, bool deserialiseAdditionalData = true)
        {
            APIThroughputStatistics.Logger.Trace(el.azs(266285788));
            this._throughputStatisticsEntry.UserId = userId;
            // Stops setters from saving while the stored values are restored.
            this._update = false;
            try
            {
                if (!this._dbAccess.Load(this._throughputStatisticsEntry, userId))
                {
                    this._dbAccess.Save(this._throughputStatisticsEntry);
                }

                if (this._throughputStatisticsEntry != null
                    && !string.IsNullOrEmpty(this._throughputStatisticsEntry.JSONContent)
                    && deserialiseAdditionalData)
                {
                    this.DeserialiseAdditionalData();
                }
            }
            finally
            {
                // Runs even when loading throws, so write-through is never left disabled.
                this._update = true;
            }
        }

        /// <summary>
        /// Removes the stored row for this user. The entity's UserId starts as an empty string, so
        /// the null check only skips when UserId was set to null, for example by Load(null).
        /// </summary>
        public void Delete()
        {
            if (this.UserId != null)
            {
                this._dbAccess.Delete(this.UserId);
            }
        }

        /// <summary>
        /// Counts stored rows whose state field for the given direction holds state.ToString().
        /// Import picks the same key that UpdateStatusImport saves ImportState under; any other
        /// direction picks the key that UpdateStatusExport saves ExportState under. Returns 0 when
        /// there is no storage accessor.
        /// </summary>
        public int CountUsersInState(APIThroughputState state, APIThroughputStateType direction)
        {
            if (this._dbAccess == null)
            {
                return 0;
            }

            string key = direction == APIThroughputStateType.Import ? el.azs(266285726) : el.azs(266285736);

            return this._dbAccess.Count(new List<MelveVia.Migrate.Common.Database.DbConstraint>()
            {
                new MelveVia.Migrate.Common.Database.DbConstraint(){ Name = key, Value = state.ToString() }
            });
        }

        /// <summary>
        /// Serialises the whole object, keeps the JSON on the entity and saves that single field.
        /// Without an accessor, even the entity's JSONContent is left unchanged.
        /// </summary>
        public void UpdateJson()
        {
            if (this._dbAccess != null)
            {
                this._throughputStatisticsEntry.JSONContent = this.SerialiseAdditionalData();
                this._dbAccess.SaveSingleObject(this._throughputStatisticsEntry, el.azs(266285708),
                    this._throughputStatisticsEntry.JSONContent);
            }
        }

        /// <summary>
        /// Saves only the entity's UserId field; does nothing without an accessor.
        /// </summary>
        public void UpdateUserId()
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.SaveSingleObject(this._throughputStatisticsEntry, el.azs(266285666), this._throughputStatisticsEntry.UserId);
            }
        }

        /// <summary>
        /// Routes to the import or export helper; a direction matching neither case is ignored.
        /// </summary>
        public void UpdateStatus(string message, APIThroughputState state, APIThroughputStateType throughputStateType)
        {
            switch (throughputStateType)
            {
                case APIThroughputStateType.Export:
                    UpdateStatusExport(message, state);
                    break;
                case APIThroughputStateType.Import:
                    UpdateStatusImport(message, state);
                    break;
            }
        }

        /// <summary>
        /// Sets the cleaned status on the entity and logs it, then assigns ImportState through the
        /// property, so StateChanged fires before storage is written. The save stores the message
        /// argument as passed and the current ImportState in one call.
        /// </summary>
        private void UpdateStatusImport(string message, APIThroughputState state)
        {
            this._throughputStatisticsEntry.ImportStatus = RemoveNullChars(message);
            APIThroughputStatistics.Logger.Trace(this._throughputStatisticsEntry.ImportStatus);
            this.ImportState = state;
            if (this._dbAccess != null)
            {
                this._dbAccess.SaveSingleObject(this._throughputStatisticsEntry, new Dictionary<string, object>()
                {
                    {
                        el.azs(266285679),
                        message
                    },
                    {
                        el.azs(266285726),
                        this.ImportState
                    }
                });
            }
        }

        /// <summary>
        /// Same order as the import helper; the status saved is the cleaned ExportStatus read back
        /// from the entity.
        /// </summary>
        private void UpdateStatusExport(string message, APIThroughputState state)
        {
            this._throughputStatisticsEntry.ExportStatus = RemoveNullChars(message);
            APIThroughputStatistics.Logger.Trace(this._throughputStatisticsEntry.ExportStatus);
            this.ExportState = state;
            if (this._dbAccess != null)
            {
                this._dbAccess.SaveSingleObject(this._throughputStatisticsEntry, new Dictionary<string, object>()
                {
                    {
                        el.azs(266285634),
                        this.ExportStatus
                    },
                    {
                        el.azs(266285736),
                        this.ExportState
                    }
                });
            }
        }

        /// <summary>
        /// Derived classes can override this; the null check makes it a no-op when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Null and empty strings come back unchanged; otherwise each occurrence of one fixed
        /// string is replaced with another.
        /// </summary>
        private static string RemoveNullChars(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = value.Replace(el.azs(266285617), el.azs(266285630));
            }
            return value;
        }

        /// <summary>
        /// True when either total is positive, for example one folder import call and nothing else.
        /// </summary>
        public bool HasItemResults()
        {
            return this.TotalExportCalls > 0 || this.TotalImportCalls > 0;
        }

        /// <summary>
        /// Orders by UserId using string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(APIThroughputStatistics that)
        {
            return this.UserId.CompareTo(that.UserId);
        }

        /// <summary>
        /// The argument is cast without a check, so an argument of another type throws
        /// InvalidCastException and null throws NullReferenceException.
        /// </summary>
        public int CompareTo(object that)
        {
            return this.UserId.CompareTo(((APIThroughputStatistics)that).UserId);
        }
        /// <summary>
        /// System.Text.Json writes the public properties not marked JsonIgnore: the counters, the
        /// six time strings, SlaveId and SizeImported. The event, the fields and the derived totals
        /// stay out.
        /// </summary>
        private string SerialiseAdditionalData()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Builds a temporary instance through the parameterless constructor, then copies the
        /// counters and time strings straight into fields. This bypasses the setters, so no save is
        /// triggered. SlaveId and SizeImported present in the JSON are not copied.
        /// </summary>
        private void DeserialiseAdditionalData()
        {
            APIThroughputStatistics loaded = System.Text.Json.JsonSerializer.Deserialize<APIThroughputStatistics>(this._throughputStatisticsEntry.JSONContent);
            this._emailExportCalls = loaded._emailExportCalls;
            this._appointmentExportCalls = loaded._appointmentExportCalls;
            this._contactExportCalls = loaded._contactExportCalls;
            this._groupExportCalls = loaded._groupExportCalls;
            this._groupMemberExportCalls = loaded._groupMemberExportCalls;
            this._taskExportCalls = loaded._taskExportCalls;
            this._folderExportCalls = loaded._folderExportCalls;
            this._otherExportCalls = loaded._otherExportCalls;
            this._documentExportCalls = loaded._documentExportCalls;
            this._chatMessageExportCalls = loaded._chatMessageExportCalls;
            this._noteExportCalls = loaded._noteExportCalls;
            this._emailImportCalls = loaded._emailImportCalls;
            this._appointmentImportCalls = loaded._appointmentImportCalls;
            this._contactImportCalls = loaded._contactImportCalls;
            this._groupImportCalls = loaded._groupImportCalls;
            this._groupMemberImportCalls = loaded._groupMemberImportCalls;
            this._taskImportCalls = loaded._taskImportCalls;
            this._folderImportCalls = loaded._folderImportCalls;
            this._noteImportCalls = loaded._noteImportCalls;
            this._otherImportCalls = loaded._otherImportCalls;
            this._documentImportCalls = loaded._documentImportCalls;
            this._chatMessageImportCalls = loaded._chatMessageImportCalls;
            this._siteMetadataImportCalls = loaded._siteMetadataImportCalls;
            this._siteMetadataExportCalls = loaded._siteMetadataExportCalls;
            this._exportStartTime = loaded._exportStartTime;
            this._exportEndTime = loaded._exportEndTime;
            this._exportDuration = loaded._exportDuration;
            this._importStartTime = loaded._importStartTime;
            this._importEndTime = loaded._importEndTime;
            this._importDuration = loaded._importDuration;
        }

        public object Clone()
        {
            // MemberwiseClone shares _dbAccess and the current StateChanged subscribers with the
            // copy.
            APIThroughputStatistics clone = (APIThroughputStatistics)this.MemberwiseClone();
            // The entity is cloned separately, so status, state or UserId changes on the copy
            // leave the original untouched.
            clone._throughputStatisticsEntry = (APIThroughputStatisticsEntity)this._throughputStatisticsEntry.Clone();
            return clone;
        }
    }
}
