/*
 * Keeps one user's migration tallies, timings, status text and state, and mirrors most changes
 * into a database row through an accessor made by DbAccessFactory. The counter setters keep the
 * assigned value in memory but send the database a one-step increment for the item column and for
 * the matching export or import total. So the stored counts are deltas added to whatever the row
 * already holds. Status updates go either to the database together with State or, when a
 * controller resolved from DI reports parallel mode, only to that controller. Load fills the
 * instance with writing turned off. The static SetMigrationStatusSuccess turns the error checks
 * into a final ResultStatus and a closing status message for Hybrid or PassThrough runs.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Per-user migration counters, timings and status; while _update is true every counter setter
    /// also pushes an increment to the database through _dbAccess, so the in-memory value and the
    /// stored value move together.
    /// </summary>
    public class UserStatistics : IUserStatistics, IComparable<UserStatistics>, IComparable
    {
        /// <summary>
        /// This is a custom .NET format string. HH is the 24-hour clock, so an afternoon time of
        /// five past two is written as 14:05:00 and not as 02:05:00.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Column names of the user statistics table (its persisted properties).
        /// </summary>
        public static class Columns
        {
            /// <summary>
            /// The constant holds the name of the UserExportName property, not ExportDisplayName.
            /// It therefore matches the column that the UserExportName setter writes through
            /// nameof.
            /// </summary>
            public const string ExportDisplayName = nameof(UserStatistics.UserExportName);
            /// <summary>
            /// Because of nameof, the constant follows a rename of State at compile time, and the
            /// column name and the property cannot drift apart.
            /// </summary>
            public const string STATE = nameof(UserStatistics.State);
        }
        
        #region Private Fields
        /// <summary>
        /// These are the backing fields for the per-category counters. Their getters return them,
        /// and HasImportErrors and HasExportErrors read many of them directly. The field names do
        /// not follow one pattern, so the string given to StoreIncrement in each setter, not the
        /// field name, decides the stored column.
        /// </summary>
        private int _successMessagesEmailExport;
        private int _failureMessagesEmailExportCount;
        private int _successMessagesCalendarExport;
        private int _failureMessagesCalendarExportCount;
        private int _successMessagesContactExport;
        private int _failureMessagesContactExportCount;
        private int _successMessagesOtherExport;
        private int _failureMessagesOtherExportCount;
        private int _successMessagesSiteMetadataExport;
        private int _failureMessagesSiteMetadataExportCount;
        private int _successMessagesDocumentFolderExport;
        private int _documentFolderExportFailure;
        private int _successMessagesDocumentExport;
        private int _documentExportFailure;
        private int _successMessagesLinkParserExport;
        private int _linkParserExportFailure;
        private int _successMessagesChatMessageExport;
        private int _chatMessageExportFailure;
        private int _successMessagesChatAttachmentExport;
        private int _chatAttachmentExportFailure;
        private int _successMessagesAppointmentExport;
        private int _appointmentExportFailure;
        private int _successMessagesTaskExport;
        private int _taskExportFailure;
        private int _successMessagesNoteExport;
        private int _noteExportFailure;
        private int _successMessagesGroupExport;
        private int _groupExportFailure;
        private int _successMessagesGroupMemberExport;
        private int _groupMemberExportFailure;
        private int _successMessagesSpaceExport;
        private int _spaceExportFailure;
        private int _successMessagesFolderExport;
        private int _failureMessagesFolderExportCount;
        private int _successMessagesFolderImport;
        private int _failureMessagesFolderImportCount;
        private int _successMessagesEmailImport;
        private int _failureMessagesEmailImportCount;
        private int _successMessagesCalendarImport;
        private int _failureMessagesCalendarImportCount;
        private int _successMessagesContactImport;
        private int _failureMessagesContactImportCount;
        private int _successMessagesOtherImport;
        private int _failureMessagesOtherImportCount;
        private int _successMessagesSiteMetadataImport;
        private int _failureMessagesSiteMetadataImportCount;
        private int _successMessagesDocumentImport;
        private int _documentImportFailure;
        private int _successMessagesDocumentFolderImport;
        private int _documentFolderImportFailure;
        private int _successMessagesLinkParserImport;
        private int _linkParserImportFailure;
        private int _successMessagesChatMessageImport;
        private int _chatMessageImportFailure;
        private int _successMessagesChatAttachmentImport;
        private int _chatAttachmentImportFailure;
        private int _successMessagesAppointmentImport;
        private int _appointmentImportFailure;
        private int _successMessagesTaskImport;
        private int _taskImportFailure;
        private int _successMessagesNoteImport;
        private int _noteImportFailure;
        private int _successMessagesGroupImport;
        private int _groupImportFailure;
        private int _successMessagesGroupMemberImport;
        private int _groupMemberImportFailure;
        private int _successMessagesSpaceImport;
        private int _spaceImportFailure;
        /// <summary>
        /// Generated per instance and never persisted or exposed by the shown code.
        /// </summary>
        private Guid _guid = Guid.NewGuid();
        /// <summary>
        /// The sync token and the time and duration strings start empty rather than null, so their
        /// getters return an empty string until something is assigned.
        /// </summary>
        private string _contactSyncToken = string.Empty;
        /// <summary>
        /// Start, end and duration values are held and written as text exactly as given. Nothing in
        /// this class parses them or applies DATE_TIME_FORMAT to them.
        /// </summary>
        private string _exportStartTime = string.Empty;
        private string _exportEndTime = string.Empty;
        private string _exportDuration = string.Empty;
        private string _importStartTime = string.Empty;
        private string _importEndTime = string.Empty;
        private string _importDuration = string.Empty;
        private string _status = string.Empty;
        /// <summary>
        /// Defaults to true so that setters persist changes; the parameterless constructor and Load
        /// turn it off to avoid writing back values while they are being populated.
        /// </summary>
        private bool _update = true;
        /// <summary>
        /// The slave id and the export name also start empty, and their setters write only
        /// non-empty values.
        /// </summary>
        private string _slaveId = string.Empty;
        private string _exportUserPrincipalName = string.Empty;
        /// <summary>
        /// This stays null after the parameterless constructor, or after the two-argument
        /// constructor with createDbAccessors false. The controller getter then still resolves a
        /// controller but skips its Initialize call.
        /// </summary>
        private Configuration? _configuration;
        /// <summary>
        /// Until something is assigned, both enum fields hold their type's default value, the
        /// member whose underlying value is zero.
        /// </summary>
        private ResultStatus _migrationStatus;
        private MigrationState _state;
        
        // Parallel migration support
        private MelveVia.Migrate.Migration.Core.ParallelMigration.IParallelMigrationController? _parallelMigrationController;
        private bool _parallelMigrationControllerResolved;
        #endregion
        
        /// <summary>
        /// The accessor is null after the parameterless constructor or with createDbAccessors
        /// false. StoreIncrement, UpdateItem and UpdateStatus reach it through null-conditional
        /// calls, but Load and Delete use it directly and need an instance that has one.
        /// </summary>
        protected MelveVia.Migrate.Common.IDbAccess _dbAccess;
        /// <summary>
        /// One NLog logger, named after the class, is shared by all instances. It is used for the
        /// status trace in UpdateStatus and for the completion lines in SetMigrationStatus.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(UserStatistics));
        /// <summary>
        /// Creates an instance without a database accessor, so StoreIncrement and UpdateItem do
        /// nothing and setters never persist.
        /// </summary>
        public UserStatistics()
        {
            // Only the property setters check _update. IncrementSizeImported,
            // IncrementSizeExported, UpdateStatus and direct StoreIncrement or UpdateItem calls go
            // to the accessor whatever this flag holds.
            _update = false;
        }
        
        /// <summary>
        /// Loads the stored row for userId right away; forceNonLocal is passed to the factory to
        /// choose central rather than local storage.
        /// </summary>
        public UserStatistics(string userId, Configuration configuration, bool forceNonLocal)
        {
            _configuration = configuration; // Store for parallel migration initialization
            // Must come before Load, which dereferences _dbAccess without a null check.
            _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, forceNonLocal);
            // Load sets _update back to true when it finishes, so every later setter call on this
            // instance persists.
            Load(userId);
        }
        
        /// <summary>
        /// Instantiates a new instance of UserStatistics, specifying DB accessor
        /// or not based on the bool parameter.
        /// </summary>
        public UserStatistics(Configuration configuration, bool createDbAccessors = true)
        {
            // When false, _dbAccess stays null and every persistence call on this instance becomes
            // a no-op.
            if (createDbAccessors)
            {
                // configuration must be non-null in this branch, because SlaveSide is read from it
                // for the factory call. A slave-side configuration passes false as forceNonLocal
                // and gets local storage; any other configuration passes true.
                _configuration = configuration; // Store for parallel migration initialization
                // Use configuration.SlaveSide instead of createDbAccessors to determine central vs local
                _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, !configuration.SlaveSide);
            }
        }
        
        /// <summary>
        /// The base constructor stores the configuration only when createDbAccessors is true; it is
        /// stored again here so the parallel controller can still be initialized when no accessor
        /// is created.
        /// </summary>
        public UserStatistics(Configuration configuration, bool update, bool createDbAccessors = true)
            : this(configuration, createDbAccessors)
        {
            _configuration = configuration; // Store for parallel migration initialization
            // This runs after the chained constructor, so update replaces the default true.
            // Passing false gives an instance whose property setters change only memory even
            // though an accessor exists, until Load sets the flag back to true.
            _update = update;
        }
        
        /// <summary>
        /// The event is raised only through OnStateChanged, which the State setter calls on a real
        /// change. Handlers receive this instance as the argument.
        /// </summary>
        public event StateChange StateChanged;

        /// <summary>
        /// The sizes are meant to change through IncrementSizeImported and IncrementSizeExported,
        /// which also update the stored values. Assigning these properties directly writes nothing.
        /// </summary>
        public long SizeImported { get; set; }
        public long SizeExported { get; set; }
        /// <summary>
        /// Each instance starts with its own new object here, so this is non-null unless a caller
        /// assigns null.
        /// </summary>
        public LinkParserUserStatistics LinkParserStats { get; set; } = new();
        
        /// <summary>
        /// The four totals are plain auto-properties, and assigning them writes nothing. Each
        /// counter setter raises the matching total by one, both here and in the stored Total
        /// column, while _update is true.
        /// </summary>
        public int TotalImportSuccess { get; set; }
        public int TotalImportFailure { get; set; }
        public int TotalExportSuccess { get; set; }
        public int TotalExportFailure { get; set; }
        /// <summary>
        /// The warning totals change through the ImportWarning and ExportWarning setters, which
        /// also store an increment. Assigning these properties directly is memory-only.
        /// </summary>
        public int TotalImportWarnings { get; set; }
        public int TotalExportWarnings { get; set; }

        /// <summary>
        /// The counts that the migration process resets before a (re)start: the totals, the retry
        /// figures and, per item type, our and their count and backlog (005's statistic rules).
        /// </summary>
        public int OurCount { get; set; }
        public int OurBacklog { get; set; }
        public int TheirCount { get; set; }
        public int TheirBacklog { get; set; }
        /// <summary>
        /// The retry figures are likewise memory-only. Nothing in this class increments, loads or
        /// stores them explicitly.
        /// </summary>
        public long RetriedItems { get; set; }
        public int RetriedFailures { get; set; }
        public int RetriedUsers { get; set; }
        /// <summary>
        /// The Exchange, SharePoint, content manager and link figures are auto-properties with no
        /// persistence logic. Only an outside caller or the accessor's Load can fill them.
        /// </summary>
        public int ExchangeOurCount { get; set; }
        public int ExchangeOurBacklog { get; set; }
        public int ExchangeTheirCount { get; set; }
        public int ExchangeTheirBacklog { get; set; }
        public int SharePointOurCount { get; set; }
        public int SharePointOurBacklog { get; set; }
        public int SharePointTheirCount { get; set; }
        public int SharePointTheirBacklog { get; set; }
        public int ContentManagerOurCount { get; set; }
        public int ContentManagerOurBacklog { get; set; }
        public int ContentManagerTheirCount { get; set; }
        public int ContentManagerTheirBacklog { get; set; }
        public int LinkOurCount { get; set; }
        public int LinkOurBacklog { get; set; }
        public int LinkTheirCount { get; set; }
        public int LinkTheirBacklog { get; set; }
        
        /// <summary>
        /// Status texts: the one parallel migration keeps while it runs, and the closing ones of
        /// a staged (export only) and of a pass-through (export and import) migration.
        /// </summary>
        public const string STARTING_PROGRESS_MESSAGE = "Migration in progress";
        /// <summary>
        /// SetMigrationStatus uses the two plain messages for Hybrid runs and the two Local
        /// messages for PassThrough runs. The warning message of each pair goes with
        /// MigrationState.Warning and the success message with MigrationState.Success.
        /// </summary>
        public const string CompleteSuccessStatusMessage = "Export completed successfully";
        public const string CompleteWarningStatusMessage = "Export completed with warnings";
        public const string CompleteSuccessStatusMessageLocal = "Migration completed successfully";
        public const string CompleteWarningStatusMessageLocal = "Migration completed with warnings";

        public string Status
        {
            // Under parallel migration the incoming value is ignored: the status is always
            // replaced with STARTING_PROGRESS_MESSAGE and forwarded to the controller as
            // InProgress.
            set
            {
                // During parallel migration, only update the overall/initial message with IN_PROGRESS
                // Individual category messages are discarded entirely
                if (UsesParallelMigration)
                {
                    // Only allow the initial/overall message to be set
                    _status = STARTING_PROGRESS_MESSAGE;
                    ParallelMigrationController?.UpdateStatus(_status, MigrationState.InProgress);
                }
                else
                {
                    // Only this non-parallel path normalizes the value. A null value is kept as
                    // null and is then passed to UpdateItem when _update is true.
                    _status = NormalizeStatusMessage(value);
                }
                
                // The stored status is written even in parallel mode, so the database sees the
                // fixed starting message rather than the discarded value.
                if (_update)
                {
                    UpdateItem(nameof(Status), _status);
                }
            }
            // In parallel mode UpdateStatus still stores its own normalized message in _status.
            // The getter can therefore return a category message even though this setter would
            // have replaced it with the fixed progress text.
            get => _status;
        }
        
        public int ImportWarning
        {
            // The stored column is always incremented by one whatever value is assigned, while the
            // local total takes the assigned value; with _update false, assignment is ignored
            // entirely and the local total does not change.
            set
            {
                if (_update)
                {
                    StoreIncrement("ImportWarning");
                    TotalImportWarnings = value;
                }
            }
            get => TotalImportWarnings;
        }
        
        /// <summary>
        /// ExportWarning follows the same rules as ImportWarning. Each assignment stores one
        /// increment of ExportWarning, and the local total takes the assigned value only while
        /// _update is true.
        /// </summary>
        public int ExportWarning
        {
            set
            {
                if (_update)
                {
                    StoreIncrement("ExportWarning");
                    TotalExportWarnings = value;
                }
            }
            get => TotalExportWarnings;
        }

        public int EmailExportSuccess
        {
            set
            {
                // Every counter setter below follows this pattern: the field takes the assigned
                // value, but the database and the running total are only ever incremented by one,
                // so callers are expected to assign the previous value plus one. Assigning 5 to a
                // counter at 2 sets the field to 5, yet the stored column and the total each grow
                // by 1.
                _successMessagesEmailExport = value;
                
                if (_update)
                {
                    StoreIncrement("EmailExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesEmailExport;
        }

        /// <summary>
        /// Folder export failures raise TotalExportFailure and are also part of HasExportErrors.
        /// One counted failure here therefore makes a Hybrid run end with warnings.
        /// </summary>
        public int FolderExportFailure
        {
            set
            {
                _failureMessagesFolderExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("FolderExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesFolderExportCount;
        }

        public int FolderExportSuccess
        {
            set
            {
                _successMessagesFolderExport = value;
                
                if (_update)
                {
                    StoreIncrement("FolderExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesFolderExport;
        }

        /// <summary>
        /// Folder import failures add to TotalImportFailure, so they make HasItemResults true.
        /// HasImportErrors does not read this field.
        /// </summary>
        public int FolderImportFailure
        {
            set
            {
                _failureMessagesFolderImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("FolderImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesFolderImportCount;
        }

        public int FolderImportSuccess
        {
            set
            {
                _successMessagesFolderImport = value;
                
                if (_update)
                {
                    StoreIncrement("FolderImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesFolderImport;
        }

        /// <summary>
        /// Failure setters follow the success pattern. Assigning 0 to reset this counter sets the
        /// field to 0, yet it still adds 1 to the stored EmailExportFailure column and to
        /// TotalExportFailure.
        /// </summary>
        public int EmailExportFailure
        {
            set
            {
                _failureMessagesEmailExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("EmailExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesEmailExportCount;
        }

        /// <summary>
        /// Appointment counters are kept apart from the calendar counters, each in its own column.
        /// Both groups feed TotalExportSuccess, so one item counted in both groups raises the total
        /// twice.
        /// </summary>
        public int AppointmentExportSuccess
        {
            set
            {
                _successMessagesAppointmentExport = value;
                
                if (_update)
                {
                    StoreIncrement("AppointmentExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesAppointmentExport;
        }

        public int AppointmentExportFailure
        {
            set
            {
                _appointmentExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("AppointmentExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _appointmentExportFailure;
        }

        /// <summary>
        /// HasExportErrors reads this counter through its backing field, so any calendar export
        /// failure yields a warning result.
        /// </summary>
        public int CalendarExportFailure
        {
            set
            {
                _failureMessagesCalendarExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("CalendarExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesCalendarExportCount;
        }

        public int CalendarExportSuccess
        {
            set
            {
                _successMessagesCalendarExport = value;
                
                if (_update)
                {
                    StoreIncrement("CalendarExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesCalendarExport;
        }

        public int CalendarImportSuccess
        {
            set
            {
                _successMessagesCalendarImport = value;
                
                if (_update)
                {
                    StoreIncrement("CalendarImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesCalendarImport;
        }

        /// <summary>
        /// This raises TotalImportFailure like the other import failures, but HasImportErrors does
        /// not look at it. A PassThrough run with only calendar import failures therefore ends as
        /// Success.
        /// </summary>
        public int CalendarImportFailure
        {
            set
            {
                _failureMessagesCalendarImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("CalendarImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesCalendarImportCount;
        }

        public int OtherExportSuccess
        {
            set
            {
                _successMessagesOtherExport = value;
                
                if (_update)
                {
                    StoreIncrement("OtherExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesOtherExport;
        }
        
        /// <summary>
        /// HasExportErrors checks this counter, so a single counted Other export failure makes a
        /// Hybrid run finish with warnings.
        /// </summary>
        public int OtherExportFailure
        {
            set
            {
                _failureMessagesOtherExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("OtherExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesOtherExportCount;
        }
        
        public int SiteMetadataExportSuccess
        {
            set
            {
                _successMessagesSiteMetadataExport = value;
                
                if (_update)
                {
                    StoreIncrement("SiteMetadataExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesSiteMetadataExport;
        }
        
        /// <summary>
        /// The failure still raises the stored and the local TotalExportFailure. The totals can
        /// therefore show failures while the warning decision, which skips this field, reports
        /// success.
        /// </summary>
        public int SiteMetadataExportFailure
        {
            set
            {
                _failureMessagesSiteMetadataExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("SiteMetadataExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesSiteMetadataExportCount;
        }

        public int DocumentExportSuccess
        {
            set
            {
                _successMessagesDocumentExport = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesDocumentExport;
        }
        
        /// <summary>
        /// HasExportErrors reads this value through the getter rather than the field. Both give the
        /// same number, since the getter only returns _documentExportFailure.
        /// </summary>
        public int DocumentExportFailure
        {
            set
            {
                _documentExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _documentExportFailure;
        }
        
        public int DocumentFolderExportSuccess
        {
            set
            {
                _successMessagesDocumentFolderExport = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentFolderExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesDocumentFolderExport;
        }
        
        public int DocumentFolderExportFailure
        {
            set
            {
                _documentFolderExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentFolderExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _documentFolderExportFailure;
        }
        
        /// <summary>
        /// These counters are separate from the LinkParserStats object. Setting them neither reads
        /// nor changes that object.
        /// </summary>
        public int LinkParserExportSuccess
        {
            set
            {
                _successMessagesLinkParserExport = value;
                
                if (_update)
                {
                    StoreIncrement("LinkParserExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesLinkParserExport;
        }
        
        public int LinkParserExportFailure
        {
            set
            {
                _linkParserExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("LinkParserExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _linkParserExportFailure;
        }
        
        public int ChatMessageExportSuccess
        {
            set
            {
                _successMessagesChatMessageExport = value;
                
                if (_update)
                {
                    StoreIncrement("ChatMessageExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesChatMessageExport;
        }
        
        public int ChatMessageExportFailure
        {
            set
            {
                _chatMessageExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("ChatMessageExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _chatMessageExportFailure;
        }

        /// <summary>
        /// Chat attachments are counted apart from chat messages. Each has its own column, and each
        /// adds to the export totals on its own.
        /// </summary>
        public int ChatAttachmentExportSuccess
        {
            set
            {
                _successMessagesChatAttachmentExport = value;
                
                if (_update)
                {
                    StoreIncrement("ChatAttachmentExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesChatAttachmentExport;
        }

        public int ChatAttachmentExportFailure
        {
            set
            {
                _chatAttachmentExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("ChatAttachmentExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _chatAttachmentExportFailure;
        }

        public int ContactExportSuccess
        {
            set
            {
                _successMessagesContactExport = value;
                
                if (_update)
                {
                    StoreIncrement("ContactExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesContactExport;
        }

        public int ContactExportFailure
        {
            set
            {
                _failureMessagesContactExportCount = value;
                
                if (_update)
                {
                    StoreIncrement("ContactExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _failureMessagesContactExportCount;
        }
        
        /// <summary>
        /// Import counters follow the same pattern against TotalImportSuccess and
        /// TotalImportFailure. No import setter touches an export total, and no export setter
        /// touches an import total.
        /// </summary>
        public int EmailImportSuccess
        {
            set
            {
                _successMessagesEmailImport = value;
                
                if (_update)
                {
                    StoreIncrement("EmailImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesEmailImport;
        }

        /// <summary>
        /// Any value above zero here makes HasImportErrors true, which gives a PassThrough run a
        /// warning result.
        /// </summary>
        public int EmailImportFailure
        {
            set
            {
                _failureMessagesEmailImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("EmailImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesEmailImportCount;
        }

        public int AppointmentImportSuccess
        {
            set
            {
                _successMessagesAppointmentImport = value;
                
                if (_update)
                {
                    StoreIncrement("AppointmentImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesAppointmentImport;
        }

        public int AppointmentImportFailure
        {
            set
            {
                _appointmentImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("AppointmentImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _appointmentImportFailure;
        }

        public int TaskExportSuccess
        {
            set
            {
                _successMessagesTaskExport = value;
                
                if (_update)
                {
                    StoreIncrement("TaskExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesTaskExport;
        }

        public int TaskExportFailure
        {
            set
            {
                _taskExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("TaskExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _taskExportFailure;
        }

        public int TaskImportSuccess
        {
            set
            {
                _successMessagesTaskImport = value;
                
                if (_update)
                {
                    StoreIncrement("TaskImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesTaskImport;
        }

        public int TaskImportFailure
        {
            set
            {
                _taskImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("TaskImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _taskImportFailure;
        }

        public int NoteExportSuccess
        {
            set
            {
                _successMessagesNoteExport = value;
                
                if (_update)
                {
                    StoreIncrement("NoteExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesNoteExport;
        }

        /// <summary>
        /// Neither HasExportErrors nor HasImportErrors reads the note counters. Note export
        /// failures add to TotalExportFailure but never produce a warning result on their own.
        /// </summary>
        public int NoteExportFailure
        {
            set
            {
                _noteExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("NoteExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _noteExportFailure;
        }

        public int NoteImportSuccess
        {
            set
            {
                _successMessagesNoteImport = value;
                
                if (_update)
                {
                    StoreIncrement("NoteImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesNoteImport;
        }

        /// <summary>
        /// For the same reason, note import failures raise TotalImportFailure and make
        /// HasItemResults true, but they do not turn a PassThrough run into a warning.
        /// </summary>
        public int NoteImportFailure
        {
            set
            {
                _noteImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("NoteImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _noteImportFailure;
        }

        public int OtherImportSuccess
        {
            set
            {
                _successMessagesOtherImport = value;
                
                if (_update)
                {
                    StoreIncrement("OtherImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesOtherImport;
        }

        public int OtherImportFailure
        {
            set
            {
                _failureMessagesOtherImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("OtherImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesOtherImportCount;
        }
        
        public int DocumentImportSuccess
        {
            set
            {
                _successMessagesDocumentImport = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesDocumentImport;
        }

        public int DocumentImportFailure
        {
            set
            {
                _documentImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _documentImportFailure;
        }
        
        public int DocumentFolderImportSuccess
        {
            set
            {
                _successMessagesDocumentFolderImport = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentFolderImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesDocumentFolderImport;
        }
        
        public int DocumentFolderImportFailure
        {
            set
            {
                _documentFolderImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("DocumentFolderImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _documentFolderImportFailure;
        }
        
        public int LinkParserImportSuccess
        {
            set
            {
                _successMessagesLinkParserImport = value;
                
                if (_update)
                {
                    StoreIncrement("LinkParserImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesLinkParserImport;
        }

        public int LinkParserImportFailure
        {
            set
            {
                _linkParserImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("LinkParserImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _linkParserImportFailure;
        }

        public int ChatMessageImportSuccess
        {
            set
            {
                _successMessagesChatMessageImport = value;
                
                if (_update)
                {
                    StoreIncrement("ChatMessageImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesChatMessageImport;
        }

        public int ChatMessageImportFailure
        {
            set
            {
                _chatMessageImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("ChatMessageImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _chatMessageImportFailure;
        }

        public int ChatAttachmentImportSuccess
        {
            set
            {
                _successMessagesChatAttachmentImport = value;
                
                if (_update)
                {
                    StoreIncrement("ChatAttachmentImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesChatAttachmentImport;
        }

        public int ChatAttachmentImportFailure
        {
            set
            {
                _chatAttachmentImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("ChatAttachmentImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _chatAttachmentImportFailure;
        }

        public int ContactImportSuccess
        {
            set
            {
                _successMessagesContactImport = value;
                
                if (_update)
                {
                    StoreIncrement("ContactImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesContactImport;
        }

        public int ContactImportFailure
        {
            set
            {
                _failureMessagesContactImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("ContactImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesContactImportCount;
        }
        
        /// <summary>
        /// Group counters and group member counters are independent. Counting a group's members
        /// leaves the group columns unchanged, and the reverse also holds.
        /// </summary>
        public int GroupExportSuccess
        {
            set
            {
                _successMessagesGroupExport = value;
                
                if (_update)
                {
                    StoreIncrement("GroupExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesGroupExport;
        }

        public int GroupExportFailure
        {
            set
            {
                _groupExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("GroupExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _groupExportFailure;
        }

        public int GroupImportSuccess
        {
            set
            {
                _successMessagesGroupImport = value;
                
                if (_update)
                {
                    StoreIncrement("GroupImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesGroupImport;
        }

        public int GroupImportFailure
        {
            set
            {
                _groupImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("GroupImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _groupImportFailure;
        }
        
        public int GroupMemberExportSuccess
        {
            set
            {
                _successMessagesGroupMemberExport = value;
                
                if (_update)
                {
                    StoreIncrement("GroupMemberExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesGroupMemberExport;
        }

        public int GroupMemberExportFailure
        {
            set
            {
                _groupMemberExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("GroupMemberExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _groupMemberExportFailure;
        }

        public int GroupMemberImportSuccess
        {
            set
            {
                _successMessagesGroupMemberImport = value;
                
                if (_update)
                {
                    StoreIncrement("GroupMemberImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesGroupMemberImport;
        }

        public int GroupMemberImportFailure
        {
            set
            {
                _groupMemberImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("GroupMemberImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _groupMemberImportFailure;
        }
        
        public int GoogleSpaceExportSuccess
        {
            set
            {
                _successMessagesSpaceExport = value;
                
                if (_update)
                {
                    // The stored column names for Google space counters are SpaceExportSuccess and
                    // its siblings, not the property names.
                    StoreIncrement("SpaceExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    TotalExportSuccess++;
                }
            }
            get => _successMessagesSpaceExport;
        }

        /// <summary>
        /// HasExportErrors reads this counter through _spaceExportFailure. One Google space export
        /// failure is enough to produce a warning result.
        /// </summary>
        public int GoogleSpaceExportFailure
        {
            set
            {
                _spaceExportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("SpaceExportFailure");
                    StoreIncrement("TotalExportFailure");
                    TotalExportFailure++;
                }
            }
            get => _spaceExportFailure;
        }
        
        public int GoogleSpaceImportSuccess
        {
            set
            {
                _successMessagesSpaceImport = value;
                
                if (_update)
                {
                    StoreIncrement("SpaceImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesSpaceImport;
        }

        public int GoogleSpaceImportFailure
        {
            set
            {
                _spaceImportFailure = value;
                
                if (_update)
                {
                    StoreIncrement("SpaceImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _spaceImportFailure;
        }

        public int SiteMetadataImportSuccess
        {
            set
            {
                _successMessagesSiteMetadataImport = value;
                
                if (_update)
                {
                    StoreIncrement("SiteMetadataImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    TotalImportSuccess++;
                }
            }
            get => _successMessagesSiteMetadataImport;
        }
        
        public int SiteMetadataImportFailure
        {
            set
            {
                _failureMessagesSiteMetadataImportCount = value;
                
                if (_update)
                {
                    StoreIncrement("SiteMetadataImportFailure");
                    StoreIncrement("TotalImportFailure");
                    TotalImportFailure++;
                }
            }
            get => _failureMessagesSiteMetadataImportCount;
        }
        
        /// <summary>
        /// The stored size is incremented before the local SizeImported, and the amount is also
        /// forwarded to the parallel migration controller when one is active; amount is added as
        /// given, so a negative value reduces the total.
        /// </summary>
        public void IncrementSizeImported(long amount)
        {
            // This is not gated by _update, so it writes whenever an accessor exists, even on an
            // instance built with update false.
            StoreIncrement(nameof(SizeImported), amount);
            SizeImported += amount;
            
            // Report size to parallel migration controller if active
            if (UsesParallelMigration)
            {
                // Only the delta is sent, not SizeImported. For example, calls with 100 and then
                // 50 send 100 and 50, while SizeImported goes from 0 to 150.
                ParallelMigrationController?.UpdateSizeImported(amount);
            }
        }
        
        /// <summary>
        /// Unlike IncrementSizeImported, export size is never reported to the parallel migration
        /// controller; only the local property and the stored value change.
        /// </summary>
        public void IncrementSizeExported(long amount)
        {
            // Here the local value changes first, which is the reverse order of
            // IncrementSizeImported. If StoreIncrement throws, SizeExported already includes the
            // amount.
            SizeExported += amount;
            StoreIncrement(nameof(SizeExported), amount);
        }

        public string ContactSyncToken
        {
            set
            {
                _contactSyncToken = value;
                // The null check keeps null out of the database; an empty string is still written.
                if (_contactSyncToken != null && _update)
                {
                    UpdateItem(nameof(ContactSyncToken), _contactSyncToken);
                }
            }
            get => _contactSyncToken;
        }

        public string ExportStartTime
        {
            set
            {
                _exportStartTime = value;
                // The guard is null-only, as in ContactSyncToken. A null start time is kept
                // locally, while the stored start time keeps its previous value.
                if (_exportStartTime != null && _update)
                {
                    UpdateItem(nameof(ExportStartTime), _exportStartTime);
                }
            }
            get => _exportStartTime;
        }
        
        public string ExportEndTime
        {
            set
            {
                _exportEndTime = value;
                if (_exportEndTime != null && _update)
                {
                    UpdateItem(nameof(ExportEndTime), _exportEndTime);
                }
            }
            get => _exportEndTime;
        }

        public string ExportDuration
        {
            set
            {
                _exportDuration = value;
                if (_exportDuration != null && _update)
                {
                    UpdateItem(nameof(ExportDuration), _exportDuration);
                }
            }
            get => _exportDuration;
        }

        public string ImportStartTime
        {
            set
            {
                _importStartTime = value;
                // Each import timing setter writes only its own column. Nothing here computes a
                // duration from the start and end values; ImportDuration is whatever the caller
                // assigns.
                if (_importStartTime != null && _update)
                {
                    UpdateItem(nameof(ImportStartTime), _importStartTime);
                }
            }
            get => _importStartTime;
        }

        public string ImportEndTime
        {
            set
            {
                _importEndTime = value;
                if (_importEndTime != null && _update)
                {
                    UpdateItem(nameof(ImportEndTime), _importEndTime);
                }
            }
            get => _importEndTime;
        }

        public string ImportDuration
        {
            set
            {
                _importDuration = value;
                if (_importDuration != null && _update)
                {
                    UpdateItem(nameof(ImportDuration), _importDuration);
                }
            }
            get => _importDuration;
        }

        public ResultStatus ResultStatus
        {
            set
            {
                _migrationStatus = value;
                if (_update)
                {
                    // SetMigrationStatus only returns a ResultStatus. A caller must assign that
                    // value here for it to be stored, and the write happens only while _update is
                    // true.
                    UpdateItem(nameof(ResultStatus), _migrationStatus);
                }
            }
            get => _migrationStatus;
        }

        /// <summary>
        /// Current migration state of the user.
        /// </summary>
        [AllowNull]
        public MigrationState State
        {
            // Assigning the current value raises no StateChanged event; a real change raises it
            // synchronously.
            get => _state;
            set
            {
                if (_state != value)
                {
                    // The field changes before the event fires, so handlers that read State see
                    // the new value. This setter itself writes nothing to the database;
                    // UpdateStatus saves State together with Status.
                    _state = value;
                    OnStateChanged();
                }
            }
        }
        
        /// <summary>
        /// Slave ID for distributed/API mode migration tracking.
        /// </summary>
        [AllowNull]
        public string SlaveId
        {
            get => _slaveId;
            set
            {
                _slaveId = value;
                // Null or empty values are kept in memory but never written, so a stored slave id
                // cannot be cleared through this setter.
                if (_update && !string.IsNullOrEmpty(_slaveId))
                {
                    UpdateItem(nameof(SlaveId), _slaveId);
                }
            }
        }
        
        /// <summary>
        /// Export user principal name (different from UserId which is the PK).
        /// </summary>
        [AllowNull]
        public string UserExportName
        {
            get => _exportUserPrincipalName;
            set
            {
                _exportUserPrincipalName = value;
                // Null or empty values are kept in memory but never written, so a stored export
                // name cannot be cleared through this setter.
                if (_update && !string.IsNullOrEmpty(_exportUserPrincipalName))
                {
                    // nameof(UserExportName) equals Columns.ExportDisplayName, so this write and
                    // any lookup built from that constant use the same column name.
                    UpdateItem(nameof(UserExportName), _exportUserPrincipalName);
                }
            }
        }

        /// <summary>
        /// UserId is the key that Load and Delete pass to the accessor, and that both CompareTo
        /// overloads order by.
        /// </summary>
        [PrimaryKey(true)]
        public virtual string? UserId { get; set; }
        
        /// <summary>
        /// Indicates whether items of this migration are migrated in parallel.
        /// </summary>
        public bool MigrateItemsInParallel { get; set; } = false;
        
        public void Load(string userId)
        {
            // UserId is assigned before loading, so it keeps the requested id even when the
            // accessor throws.
            UserId = userId;
            // Turned off so the property setters called while the row is loaded do not write back
            // or increment stored values; the finally turns persistence back on even when loading
            // throws.
            _update = false;

            try
            {
               _dbAccess.Load(this, userId);
            }
            finally
            {
                // This always ends with persistence on. An instance built with update false writes
                // through its setters after any Load call.
                _update = true;
            }
        }
        
        public void Delete()
        {
            if (UserId != null)
            {
                // There is no null check on the accessor here. Deleting requires an instance built
                // with one, and a null UserId makes the call do nothing.
                _dbAccess.Delete(UserId);
            }
        }

        /// <summary>
        /// A no-op when no database accessor exists; amount defaults to one item.
        /// </summary>
        public void StoreIncrement(string field, long amount = 1)
        {
            // Each call sends a one-entry dictionary. A counter setter therefore makes two
            // separate Increment calls, one for its own column and one for the total.
            _dbAccess?.Increment(this, new Dictionary<string, long>{{field, amount}});
        }

        public void UpdateItem(string field, object? value)
        {
            // The value is passed on as given, so enums arrive boxed and strings arrive unchanged,
            // including empty ones.
            _dbAccess?.SaveSingleObject(this, field, value);
        }

        /// <summary>
        /// In parallel mode the message and state go only to the controller: the local State is not
        /// changed, StateChanged is not raised and nothing is written to the database.
        /// </summary>
        public void UpdateStatus(string message, MigrationState state = MigrationState.InProgress)
        {
            // Unlike the Status setter, this normalizes the message even in parallel mode. The
            // controller then receives that text with the caller's state, not the fixed progress
            // message.
            var normalized = NormalizeStatusMessage(message);
            _status = normalized;
            // Every status message reaches the trace log before the mode check, so it is logged in
            // parallel mode as well.
            Logger.Trace(_status);

            if (UsesParallelMigration)
            {
                ParallelMigrationController?.UpdateStatus(normalized, state);
                return;
            }
            
            // Assigning through the State property raises StateChanged when the value differs,
            // before the save below runs. Handlers therefore see the new state before it is
            // stored.
            State = state;
            // Status and State are written together in one call so the stored message and state
            // stay consistent.
            _dbAccess?.SaveSingleObject(this, new Dictionary<string, object?>
            {
                {nameof(Status), Status},
                {nameof(State), State}
            });
        }
        
        /// <summary>
        /// Gets the current migration state, potentially querying from the parallel migration controller.
        /// </summary>
        /// <returns>The current migration state</returns>
        public MigrationState GetCurrentState()
        {
            // If using parallel migration, query from controller
            if (UsesParallelMigration)
            {
                // Unknown from the controller is treated as no answer, so the local State is
                // returned instead.
                var controllerState = ParallelMigrationController?.GetState();
                // controllerState is nullable, so a missing controller also falls through to the
                // local State. If the controller answers Warning while the local State is
                // InProgress, Warning is returned.
                if (controllerState != null && controllerState != MigrationState.Unknown)
                {
                    return controllerState.Value;
                }
            }
            
            // Otherwise return the local state
            return State;
        }
        
        /// <summary>
        /// Being protected virtual, this can be overridden in a subclass. The null-conditional call
        /// makes a state change with no subscribers a no-op.
        /// </summary>
        protected virtual void OnStateChanged() => StateChanged?.Invoke(this);
        
        /// <summary>
        /// Collapses a doubled separator such as "Importing: : Mail" to "Importing: Mail"; null or
        /// empty input is returned unchanged.
        /// </summary>
        private static string NormalizeStatusMessage(string message)
        {
            const string colonSpaceTwice = ": : ";
            const string colonSpace = ": ";
            if (!string.IsNullOrEmpty(message))
            {
                // Replace handles every non-overlapping match in one pass. A tripled separator
                // such as "a: : : b" becomes "a: : b", not "a: b".
                message = message.Replace(colonSpaceTwice, colonSpace);
            }
            return message;
        }

        /// <summary>
        /// Returns true when any export success, import success or import failure has been counted;
        /// export failures alone do not count as item results.
        /// </summary>
        public bool HasItemResults()
        {
            // Only the four running totals are read, never the per-category fields. An instance
            // whose totals are zero reports false even if a category field is above zero.
            return TotalExportSuccess > 0 
                   || TotalImportSuccess > 0
                   || TotalImportFailure > 0
                   || TotalImportSuccess > 0;
        }
        
        /// <summary>
        /// An import failure in any of the listed categories makes the run finish with warnings;
        /// calendar, folder and site metadata import failures are not part of this check, so they
        /// never turn the result into a warning.
        /// </summary>
        public bool HasImportErrors()
        {
            // A single counter above zero is enough, and counts are not compared with each other.
            // Some conditions read fields and others read properties, but those getters return the
            // same fields, so the result is identical.
            if (_appointmentImportFailure > 0 ||
                (_failureMessagesContactImportCount ) > 0 ||
                (_failureMessagesEmailImportCount ) > 0 ||
                _groupImportFailure > 0 ||
                DocumentImportFailure > 0 ||
                (_failureMessagesOtherImportCount ) > 0 ||
                _taskImportFailure > 0 ||
                _groupMemberImportFailure > 0 ||
                DocumentFolderImportFailure > 0 ||
                _spaceImportFailure > 0 ||
                ChatMessageImportFailure > 0 ||
                ChatAttachmentImportFailure > 0 ||
                LinkParserImportFailure > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Site metadata export failures are not part of this check, so they alone never turn the
        /// result into a warning.
        /// </summary>
        public bool HasExportErrors()
        {
            // For example, one GoogleSpaceExportFailure makes this true, while any number of site
            // metadata export failures alone leaves it false.
            if (_appointmentExportFailure > 0 ||
                (_failureMessagesCalendarExportCount ) > 0 ||
                (_failureMessagesContactExportCount ) > 0 ||
                (_failureMessagesEmailExportCount ) > 0 ||
                _groupExportFailure > 0 ||
                (_failureMessagesFolderExportCount ) > 0 ||
                DocumentExportFailure > 0 ||
                (_failureMessagesOtherExportCount) > 0 ||
                _taskExportFailure > 0 ||
                _groupMemberExportFailure > 0 ||
                DocumentFolderExportFailure > 0 ||
                _spaceExportFailure > 0 ||
                ChatMessageExportFailure > 0 ||
                ChatAttachmentExportFailure > 0 ||
                LinkParserExportFailure > 0 )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Orders instances by UserId using string comparison; a null UserId on this instance
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(UserStatistics that)
        {
            // string.CompareTo is culture-sensitive, so the order can differ between cultures. A
            // null that throws when that.UserId is read, and a null that.UserId against a non-null
            // UserId gives a positive result.
            return UserId.CompareTo(that.UserId);
        }

        /// <summary>
        /// The argument must be a UserStatistics; any other type throws InvalidCastException from
        /// the cast.
        /// </summary>
        public int CompareTo(object that)
        {
            return UserId.CompareTo(((UserStatistics) that).UserId);
        }
        
        /// <summary>
        /// Determines whether a migration status is set to Success or not.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="statistics"></param>
        /// <returns></returns>
        public static ResultStatus SetMigrationStatusSuccess(Configuration configuration, IUserStatistics statistics)
        {
            // This only passes on the method from configuration. The closing message and state are
            // written through statistics.UpdateStatus as a side effect, and the returned status is
            // not stored by this call.
            return SetMigrationStatus(statistics, configuration.MigrationMethod);
        }
        
        /// <summary>
        /// Hybrid checks only export errors, while PassThrough checks both export and import
        /// errors; any other method leaves the status at Unknown and writes no status message.
        /// </summary>
        private static ResultStatus SetMigrationStatus(IUserStatistics stats, MigrationMethod value)
        {
            ResultStatus status = ResultStatus.Unknown;

            if (value == MigrationMethod.Hybrid)
            {
                if (stats.HasExportErrors())
                {
                    Logger.Info("Migration completed with warnings.");
                    status = ResultStatus.SuccessWithWarnings;
                    // For a UserStatistics instance in parallel mode, this closing message and
                    // state go to the controller and not to the database.
                    stats.UpdateStatus(CompleteWarningStatusMessage, MigrationState.Warning);
                }
                else
                {
                    Logger.Info("Migration completed successfully.");
                    status = ResultStatus.Success;
                    stats.UpdateStatus(CompleteSuccessStatusMessage, MigrationState.Success);
                }
            }
            else if (value == MigrationMethod.PassThrough)
            {
                // || short-circuits, so HasImportErrors runs only when there are no export errors.
                // Either kind of error gives the same warning message and state.
                if (stats.HasExportErrors() || stats.HasImportErrors())
                {
                    Logger.Info("Migration completed with warnings.");
                    status = ResultStatus.SuccessWithWarnings;
                    stats.UpdateStatus(CompleteWarningStatusMessageLocal, MigrationState.Warning);
                }
                else
                {
                    // Unlike the other branches, a clean PassThrough completion writes no log
                    // line.
                    status = ResultStatus.Success;
                    stats.UpdateStatus(CompleteSuccessStatusMessageLocal, MigrationState.Success);
                }
            }

            return status;
        }
        
        #region Parallel Migration Support
        
        /// <summary>
        /// Gets or resolves the parallel migration controller from DI.
        /// </summary>
        private IParallelMigrationController? ParallelMigrationController
        {
            // Resolution happens at most once per instance: the flag is set even when DI returns
            // null, so a missing controller is not looked up again on every access.
            get
            {
                // Resolve once and cache
                if (_parallelMigrationController == null && !_parallelMigrationControllerResolved)
                {
                    // The first read of this property triggers the lookup. The Status setter,
                    // UpdateStatus, GetCurrentState and IncrementSizeImported all reach it through
                    // UsesParallelMigration.
                    _parallelMigrationController = MelveVia.Migrate.Common.DI.DIProvider.Resolve<IParallelMigrationController>();
                    
                    // Initialize with the stored configuration and the user id
                    if (_parallelMigrationController != null && !string.IsNullOrEmpty(UserId) && _configuration != null)
                    {
                        // Because the result is cached, Initialize is never retried. UserId and
                        // the configuration must therefore be set before anything first reads the
                        // controller, or the controller stays uninitialized for this instance.
                        _parallelMigrationController.Initialize(_configuration, UserId);
                    }
                    
                    _parallelMigrationControllerResolved = true;
                }
                // UsesParallelMigration reads MigrateItemsInParallel from this controller, not the
                // instance's own MigrateItemsInParallel property. Setting that property does not
                // switch this class into parallel mode.
                return _parallelMigrationController;
            }
        }
        
        /// <summary>
        /// Checks if parallel migration is enabled for this UserStatistics instance.
        /// </summary>
        [NotPersistable]
        private bool UsesParallelMigration => ParallelMigrationController?.MigrateItemsInParallel ?? false;
        
        #endregion
    }
}
