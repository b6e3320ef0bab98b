/*
 * Works out where each entity type is stored and builds the database access object and schema
 * savers for it. Static tables, filled once in the static constructor, map types to a storage
 * location and mark types as master, central or needing no app id. A type may appear in several of
 * these tables. On the local path, GetLocalConnectionString turns the type's location into a
 * SQLite connection string through the folder context, adding the app id or domain database where
 * that location needs them. Otherwise InitializeRemote uses the configured provider and SQL
 * connection string. DbContextInitializeParams carries the configuration values that feed the
 * constructor chain.
 */
using System.Collections;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using MelveVia.Migrate.Migration.Core.HiddenConfigSettings;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Metrics;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.TotalStats;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Npgsql;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using NLog;


namespace MelveVia.Migrate.Migration.Core
{
    public partial class DbContext
    {
        /// <summary>
        /// Maps each entity type to its storage location. GetLocation falls back to SecureCacheData
        /// for any type not listed here, and GetDbTypes exposes exactly these keys.
        /// </summary>
        private static readonly Dictionary<Type, DbContextLocation> LocationsByType;

        // are all objectts which can be found in the MasterDatabase - so there is only one database
        private static readonly HashSet<Type> MasterDatabaseTypes;

        // database objects which don't require anyw storage location - they can't be mailbox based or context
        private static readonly HashSet<Type> TypesWithoutAppId;

        // tables that sit in the InternalObjectsDbContextLocation.CentralDatabase 
        private static readonly HashSet<Type> CentralDatabaseTypes;

        /// <summary>
        /// Supplies the database name, domain database, SQL connection string and the central and
        /// hybrid flags that every path below reads.
        /// </summary>
        private readonly DbContextSettings _settings;
        /// <summary>
        /// When true, InitializeDbAccess and InitializeSchemaSaver use a SQLite file picked by
        /// location, and IsCentralDatabaseType always returns false.
        /// </summary>
        private readonly bool _useLocalDatabase;
        /// <summary>
        /// Entity type this context serves: its location selects the local connection string,
        /// EnsureAppId checks it, and it is passed on to BuildDbAccess.
        /// </summary>
        private readonly Type _type;
        private readonly bool _inheritedMembers;
        /// <summary>
        /// Must be non-empty for any type outside TypesWithoutAppId, which EnsureAppId enforces.
        /// The per-app connection string getters also receive it.
        /// </summary>
        private readonly string _appId;
        private readonly bool _ignoreCase;
        /// <summary>
        /// Schema used by the first Postgre schema saver added in InitializeRemote.
        /// </summary>
        private readonly string _databaseSchema;
        /// <summary>
        /// Schema used by the second Postgre schema saver, added next to the one for
        /// _databaseSchema.
        /// </summary>
        private readonly string _domainDatabaseSchema;
        private readonly FolderContext _folderContext;
        /// <summary>
        /// Replaced by a new HybridDbSchemaSaver on every CreateSchemaSaver call.
        /// </summary>
        private HybridDbSchemaSaver? _schemaSaver;
        /// <summary>
        /// Set by InitializeDbAccess, and reset to null when InitializeRemote runs only for schema
        /// savers.
        /// </summary>
        private IDbAccess? _dbAccess;
        /// <summary>
        /// Picks the access implementation on the remote path and decides whether InitializeRemote
        /// may add Postgre schema savers.
        /// </summary>
        private readonly DatabaseProvider _databaseProvider;
        private static readonly NLog.Logger Logger = LogManager.GetLogger("Migrate-Start");
        /// <summary>
        /// Written only through SetDbKey. DbKey reads it with the null-forgiving operator, so it
        /// returns null until the key has been set.
        /// </summary>
        private string? _dbKey;

        /// <summary>
        /// Runs once before first use and fills all four static tables, so the lookups below never
        /// see them unset.
        /// </summary>
        static DbContext()
        {
            // A type can sit in several tables at once. For example, MigrationHistory maps to
            // History here and is also a central and a master type, so each check reads its own
            // table.
            LocationsByType = new Dictionary<Type, DbContextLocation>
            {
                { typeof(UserStatistics), DbContextLocation.Statistics },
                { typeof(TotalStatistics), DbContextLocation.Statistics },
                { typeof(ParallelStatistics), DbContextLocation.Statistics },
                { typeof(APIThroughputStatisticsEntity), DbContextLocation.Statistics },
                { typeof(InternalSystemAddressBookContact), DbContextLocation.SystemAddressBook },
                { typeof(DbContext), DbContextLocation.SystemAddressBook },
                { typeof(GoogleAuthCache), DbContextLocation.AuthCache },
                { typeof(BoxOAuthCache), DbContextLocation.AuthCache },
                { typeof(DropboxOAuthCache), DbContextLocation.AuthCache },
                { typeof(DropboxPKCE), DbContextLocation.AuthCache },
                { typeof(MicrosoftGraphOAuthCache), DbContextLocation.AuthCache },
                { typeof(CachedGoogleToken), DbContextLocation.AuthCache },
                { typeof(MicrosoftAccessTokenCache), DbContextLocation.AuthCache },
                { typeof(ItemResultExport), DbContextLocation.Results },
                { typeof(ItemResultImport), DbContextLocation.Results },
                { typeof(InternalDriveFileMapping), DbContextLocation.DocumentMapping },
                { typeof(MigrationHistory), DbContextLocation.History },
                { typeof(InternalDocumentRecord), DbContextLocation.DocumentRecord },
                { typeof(InternalDocumentRecordPersistent), DbContextLocation.DocumentRecordPersistent },
                { typeof(ItemResultExportFailure), DbContextLocation.FailedResultsCache },
                { typeof(ItemResultImportFailure), DbContextLocation.FailedResultsCache },
                { typeof(ItemResultExportSuccess), DbContextLocation.SuccessResultsCache },
                { typeof(ItemResultImportSuccess), DbContextLocation.SuccessResultsCache },
                { typeof(MigrationHistoryCache), DbContextLocation.HistoryCache },
                { typeof(CentralMigrationHistory), DbContextLocation.CentralHistory },
                { typeof(PersistentHistoryItem), DbContextLocation.PersistentHistory },
                { typeof(CentralFailedItemRetry), DbContextLocation.CentralFailedItems },
                { typeof(InternalSharePointCache), DbContextLocation.SecureData },
                { typeof(InternalDropboxUserGroupCache), DbContextLocation.SecureData },
                { typeof(InternalAdUserCache), DbContextLocation.SecureData },
                { typeof(InternalUserCache), DbContextLocation.SecureData },
                { typeof(InternalGroupCache), DbContextLocation.SecureData },
                { typeof(InternalObjectCache), DbContextLocation.SecureData },
                { typeof(InternalProcessingItem), DbContextLocation.SecureData },
                { typeof(InternalDriveUserStatus), DbContextLocation.SecureData },
                { typeof(InternalDictionaryCache), DbContextLocation.SecureData },
                { typeof(InternalTeamDriveMembers), DbContextLocation.SecureData },
                { typeof(InternalChannelFileSystemInfo), DbContextLocation.SecureData },
                { typeof(InternalSharingLinkNotification), DbContextLocation.SecureData },
                { typeof(InternalSharePointItemImport), DbContextLocation.SecureData },
                { typeof(InternalUserProfileCache), DbContextLocation.SecureData },
                { typeof(BaseEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(DropboxEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(BoxEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(FileSystemEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(SharePointOneDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(GoogleDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(FileScanStatisticsEntity), DbContextLocation.EnvironmentScanFileStatistics },
                { typeof(UniqueFileEntity), DbContextLocation.EnvironmentScanUniqueFileStatistics },
                { typeof(UniqueFolderEntity), DbContextLocation.EnvironmentScanUniqueFolderStatistics },
                { typeof(ScanErrorEntity), DbContextLocation.EnvironmentScanFileStatistics },
                { typeof(SharePointUserLibraryReport), DbContextLocation.EnvironmentScanFileCustomData },
                { typeof(FailedItemRetry), DbContextLocation.FailedItemRetry },
                { typeof(EmailScanErrorEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(EmailScanFolderEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(EmailScanStatisticsEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(InternalMatter), DbContextLocation.CentralisedObject },
                { typeof(InternalSharePointMigrationApiImportJob), DbContextLocation.CentralisedObject },
                { typeof(InternalTeamChannelToSpaceMapping), DbContextLocation.CentralisedObject },
                { typeof(InternalSpaceToSpaceMapping), DbContextLocation.CentralisedObject },
                { typeof(InternalBinaryValue), DbContextLocation.DictionaryCache },
                { typeof(InternalBinaryChildValue), DbContextLocation.DictionaryCache },
                { typeof(InternalBinaryValueStatic), DbContextLocation.DomainDictionaryCache },
                { typeof(InternalBinaryFileData), DbContextLocation.FileData },
                { typeof(HiddenConfigSetting), DbContextLocation.Resources },
                { typeof(MetricsEntity), DbContextLocation.ProcessMetrics },
            };

            // tables that sit in the InternalObjectsDbContextLocation.CentralDatabase 
            CentralDatabaseTypes = new HashSet<Type>
            {
                typeof(MigrationHistory),
                typeof(BoxOAuthCache),
                typeof(InternalDocumentRecord),
                typeof(PersistentHistoryItem),
                typeof(InternalMatter),
                typeof(MicrosoftGraphOAuthCache),
                typeof(DropboxOAuthCache),
                typeof(DropboxPKCE),
                typeof(InternalSharePointMigrationApiImportJob),
                typeof(MicrosoftGraphDeviceFlowOAuthCache),
                typeof(InternalTeamChannelToSpaceMapping),
                typeof(InternalSpaceToSpaceMapping)
            };

            // database objects which don't require anyw storage location - they can't be mailbox based or context
            TypesWithoutAppId = new HashSet<Type>
            {
                typeof(InternalSystemAddressBookContact),
                typeof(GoogleAuthCache),
                typeof(CachedGoogleToken),
                typeof(InternalDriveFileMapping),
                typeof(DbContext),
                typeof(ParallelStatistics),
                typeof(UserStatistics),
                typeof(TotalStatistics),
                typeof(ItemResultExportFailure),
                typeof(ItemResultImportFailure),
                typeof(ItemResultExportSuccess),
                typeof(ItemResultImportSuccess),
                typeof(MicrosoftAccessTokenCache),
                typeof(HiddenConfigSetting),
                typeof(MetricsEntity)
            };

            // are all objectts which can be found in the MasterDatabase - so there is only one database
            MasterDatabaseTypes = new HashSet<Type>
            {
                typeof(InternalAppointment),
                typeof(InternalMailMessage),
                typeof(CloudStorageMailMetadata),
                typeof(InternalGroup),
                typeof(InternalGroupMember),
                typeof(InternalContact),
                typeof(InternalCalendar),
                typeof(InternalLabel),
                typeof(InternalAddressBook),
                typeof(InternalSystemAddressBookContact),
                typeof(InternalDocument),
                typeof(InternalChatMessage),
                typeof(InternalPrivateChatRehydrationMessage),
                typeof(InternalPrivateChatRehydrationMessageEntry),
                typeof(InternalSite),
                typeof(InternalTask),
                typeof(InternalSignature),
                typeof(InternalDelegateUser),
                typeof(InternalFilter),
                typeof(InternalForwardingSettings),
                typeof(InternalPopSettings),
                typeof(InternalImapSettings),
                typeof(InternalNickname),
                typeof(InternalProcessingItem),
                typeof(InternalSkipItem),
                typeof(InternalNote),
                typeof(InternalMailRule),
                typeof(InternalOutOfOffice),
                typeof(InternalJournalRecord),
                typeof(MigrationHistoryCache),
                typeof(ItemResultExportFailure),
                typeof(ItemResultImportFailure),
                typeof(ItemResultExportSuccess),
                typeof(ItemResultImportSuccess),
                typeof(GoogleAuthCache),
                typeof(CachedGoogleToken),
                typeof(MicrosoftAccessTokenCache),
                typeof(UserStatistics),
                typeof(TotalStatistics),
                typeof(ParallelStatistics),
                typeof(InternalDriveFileMapping),
                typeof(InternalDocumentRecord),
                typeof(InternalDocumentRecordPersistent),
                typeof(InternalAdUserCache),
                typeof(InternalUserCache),
                typeof(InternalGroupCache),
                typeof(InternalObjectCache),
                typeof(InternalDictionaryCache),
                typeof(ItemResultExport),
                typeof(ItemResultImport),
                typeof(CentralMigrationHistory),
                typeof(PersistentHistoryItem),
                typeof(InternalSharePointCache),
                typeof(CentralFailedItemRetry),
                typeof(BaseEnvironmentScanUnit),
                typeof(DropboxEnvironmentScanUnit),
                typeof(BoxEnvironmentScanUnit),
                typeof(FileSystemEnvironmentScanUnit),
                typeof(SharePointOneDriveEnvironmentScanUnit),
                typeof(GoogleDriveEnvironmentScanUnit),
                typeof(FileScanStatisticsEntity),
                typeof(UniqueFileEntity),
                typeof(UniqueFolderEntity),
                typeof(ScanErrorEntity),
                typeof(SharePointUserLibraryReport),
                typeof(EmailScanErrorEntity),
                typeof(EmailScanFolderEntity),
                typeof(EmailScanStatisticsEntity),
                typeof(InternalMatter),
                typeof(InternalDriveUserStatus),
                typeof(InternalTeamDriveMembers),
                typeof(InternalSharePointItem),
                typeof(InternalSharePointItemImport),
                typeof(InternalBinaryValue),
                typeof(InternalBinaryChildValue),
                typeof(InternalBinaryValueStatic),
                typeof(InternalBinaryFileData),
                typeof(InternalCloudStorageObject),
                typeof(InternalDropboxItem),
                typeof(InternalSharingLinkNotification),
                typeof(InternalDropboxUserGroupCache),
                typeof(InternalChannelFileSystemInfo),
                typeof(InternalSharePointMigrationApiImportJob),
                typeof(InternalTeamPlan),
                typeof(InternalTeamPlanBucket),
                typeof(InternalTeamPlanTask),
                typeof(InternalTeamChannelTab),
                typeof(FailedItemRetry),
                typeof(InternalSharePointListMetadata),
                typeof(HiddenConfigSetting),
                typeof(InternalSpaceMessage),
                typeof(InternalSpace),
                typeof(InternalMailDelegateSettings),
                typeof(InternalTeamChannelToSpaceMapping),
                typeof(MetricsEntity),
                typeof(InternalSpaceToSpaceMapping),
                typeof(InternalSharePointItemPermissions),
                typeof(InternalUserProfileCache),
            };

        }



        /// <summary>
        /// Wraps the configuration in DbContextInitializeParams and passes the remaining arguments
        /// unchanged to the other constructor, including forceNonLocal and ignoreCase with their
        /// false defaults.
        /// </summary>
        public DbContext(Configuration configuration, Type type,string userId, bool inheritedMembers,
            bool forceNonLocal = false, bool ignoreCase = false) : this(new DbContextInitializeParams(configuration),
            type, userId, inheritedMembers,forceNonLocal, ignoreCase)
        {
        }

        /// <summary>
        /// Returns whatever SetDbKey last stored, or null if it was never called.
        /// </summary>
        public string DbKey => _dbKey!;

        /// <summary>
        /// Only writer of _dbKey. Calling it again overwrites the earlier key.
        /// </summary>
        private void SetDbKey(string dbKey)
        {
            _dbKey = dbKey;

        }

        /// <summary>
        /// Always the configured SQL connection string, whether or not this context uses the local
        /// SQLite database.
        /// </summary>
        public string ConnectionString => _settings.GetSqlConnectionString();

        /// <summary>
        /// Builds a new access object on each call and overwrites _dbAccess. Both branches of
        /// InitializeDbAccess assign it from BuildDbAccess, so the returned value is set.
        /// </summary>
        public IDbAccess CreateDbAccess()
        {
            InitializeDbAccess();
            return _dbAccess!;
        }

        /// <summary>
        /// Returns a fresh saver on each call. It holds a SQLite saver when the database is local,
        /// plus two Postgre savers when hybrid mode is on. It may hold neither.
        /// </summary>
        public IDbSchemaSaver CreateSchemaSaver()
        {
            InitializeSchemaSaver();
            return _schemaSaver!;
        }

        /// <summary>
        /// Keys the mapped types by their short name and ignores case, so "userstatistics" finds
        /// UserStatistics. ToDictionary throws ArgumentException if two mapped types share a name.
        /// </summary>
        public static IDictionary<string, Type> GetDbTypes()
        {
            return LocationsByType.Keys.ToDictionary(c => c.Name, c => c, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// forceNonMaster wins over the table. Otherwise the answer is whether the type is listed
        /// in MasterDatabaseTypes.
        /// </summary>
        private static bool IsMasterDatabaseType(Type type, bool forceNonMaster)
        {
            if (forceNonMaster)
            {
                return false;
            }

            return MasterDatabaseTypes.Contains(type);
        }

        /// <summary>
        /// All three conditions must hold. For example, MigrationHistory with central storage
        /// enabled but a local database gives false.
        /// </summary>
        private bool IsCentralDatabaseType(Type type)
        {
            return _settings.IsCentralDatabaseEnabled() && _useLocalDatabase == false && CentralDatabaseTypes.Contains(type);
        }

        private void InitializeDbAccess()
        {
            // The local path hands BuildDbAccess the SQLite provider and the location-specific
            // file connection string, not the configured provider.
            if (_useLocalDatabase)
            {
                
                _dbAccess = DbAccessFactory.BuildDbAccess(CmtDbType.SQLite, GetLocalConnectionString(), _settings.GetDatabaseName(), _type, _inheritedMembers, _ignoreCase);
                return;
            }

            // The remote path builds only the access object and adds no schema savers, so
            // _schemaSaver is not touched here.
            InitializeRemote(true, false);
        }

        private void InitializeSchemaSaver()
        {
            // Starts an empty composite saver. The steps below add savers to it, and they are
            // independent of each other.
            _schemaSaver = new HybridDbSchemaSaver();

            if (_useLocalDatabase)
            {
                // The local SQLite saver uses the same location-based connection string as the
                // access object, so it writes to the same file.
                _schemaSaver.Add(new DbSchemaSaver<SQLiteConnection, SQLiteCommand>(GetLocalConnectionString(), _settings.GetDatabaseName(), _folderContext));
            }

            // Hybrid mode adds remote savers, whether or not the local saver was added.
            if (_settings.IsHybridDb())
            {
                // Passing createDbAccess false also sets _dbAccess to null. A CreateSchemaSaver
                // call in hybrid mode therefore clears the field set by an earlier CreateDbAccess,
                // though callers keep the object they were given.
                InitializeRemote(false, true);
            }
        }

        /// <summary>
        /// addSchemaSavers assumes _schemaSaver already exists, which InitializeSchemaSaver
        /// ensures. createDbAccess decides whether _dbAccess ends up built or null.
        /// </summary>
        private void InitializeRemote(bool createDbAccess, bool addSchemaSavers)
        {
            if (addSchemaSavers)
            {
                // Adds two Postgre savers only when the provider is SQLite3. Both use the
                // configured SQL connection string, one with _databaseSchema and one with
                // _domainDatabaseSchema. Any other provider throws instead.
                if (_databaseProvider == DatabaseProvider.SQLite3)
                {
                    _schemaSaver!.Add(new DbSchemaSaverPostgre<NpgsqlConnection, NpgsqlCommand>(_settings.GetSqlConnectionString(), _databaseSchema, _folderContext));
                    _schemaSaver.Add(new DbSchemaSaverPostgre<NpgsqlConnection, NpgsqlCommand>(_settings.GetSqlConnectionString(), _domainDatabaseSchema , _folderContext));
                }
                else
                {
                    // Reached when savers are requested with a provider other than SQLite3.
                    // Nothing is added before the throw.
                    throw new InvalidOperationException(
                        "if we split a db on to a sqllite, then it should only be sqllite3 provider - this should be dictatated in the Util.DbContextToInitializeParams");
                }
            }

            if (createDbAccess)
            {

                // Uses the configured provider and connection string rather than a local file. The
                // return skips the reset below.
                _dbAccess = DbAccessFactory.BuildDbAccess(_databaseProvider, _settings.GetSqlConnectionString(), _settings.GetDatabaseName(), _type, _inheritedMembers, _ignoreCase);
                return;
            }

            // Reached only when savers were wanted without an access object, so the field holds no
            // object left over from an earlier call.
            _dbAccess = null;

        }

        /// <summary>
        /// Types not in LocationsByType get SecureCacheData. For example, InternalMailMessage is
        /// not a key, so it resolves to the per-app data cache.
        /// </summary>
        public static DbContextLocation GetLocation(Type t)
        {
            // Fallback location for any unmapped type.
            DbContextLocation itemDatabaseLocation = DbContextLocation.SecureCacheData;

            if (LocationsByType.ContainsKey(t))
            {
                itemDatabaseLocation = LocationsByType[t];
            }


            return itemDatabaseLocation;
        }

        /// <summary>
        /// Validates the app id first, then picks the SQLite connection string for the type's
        /// location. Most locations pass the database name. Per-app locations also pass _appId.
        /// CentralHistory, CentralFailedItems and DomainDictionaryCache use the domain database
        /// instead.
        /// </summary>
        private string GetLocalConnectionString()
        {
            // Runs before the switch, so a missing app id fails even for a location whose getter
            // would not use it.
            EnsureAppId();

            string connectionString;

            // Resolves the location from _type, with the SecureCacheData fallback for unmapped
            // types.
            switch (GetLocation(_type))
            {
                case DbContextLocation.Statistics:
                    connectionString = _folderContext.Database.GetStatisticsConnectionString(_settings.GetDatabaseName());
                    break;
                case DbContextLocation.SystemAddressBook:
                    connectionString = _folderContext.Database.GetSystemAddressBookConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.AuthCache:
                    connectionString = _folderContext.Database.GetAuthCacheConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.Results:
                    connectionString = _folderContext.Database.GetResultsConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.DocumentMapping:
                    connectionString = _folderContext.Database.GetFolderMappingsConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.History:
                    connectionString = _folderContext.Database.GetHistoryConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.PersistentHistory:
                    connectionString = _folderContext.Database.GetPersistentHistoryConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.FileData:
                    connectionString = _folderContext.Database.GetFileDataConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.DocumentRecord:
                    // DocumentRecord and DocumentRecordPersistent share one getter and differ only
                    // in this final flag, false here and true below.
                    connectionString = _folderContext.Database.GetDocumentRecordConnectionString(   _settings.GetDatabaseName(), _appId, false);
                    break;
                case DbContextLocation.DocumentRecordPersistent:
                    // The persistent variant of the document record connection string, selected by
                    // passing true.
                    connectionString = _folderContext.Database.GetDocumentRecordConnectionString(   _settings.GetDatabaseName(), _appId, true);
                    break;
                case DbContextLocation.CentralisedObject:
                    connectionString = _folderContext.Database.GetCentralisedObjectConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.FailedResultsCache:
                    connectionString = _folderContext.Database.GetItemResultFailureConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.SuccessResultsCache:
                    connectionString = _folderContext.Database.GetItemResultSuccessConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.FailedItemRetry:
                    connectionString = _folderContext.Database.GetFailedItemRetryConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.HistoryCache:
                    connectionString = _folderContext.Database.GetHistoryCacheConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.SecureData:
                    connectionString = _folderContext.Database.GetDataConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.SecureCacheData:
                    // The fallback location, used by every type that LocationsByType does not
                    // list.
                    connectionString = _folderContext.Database.GetDataCacheConnectionString(   _settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.EnvironmentScan:
                    connectionString = _folderContext.Database.GetEnvironmentScanConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.EnvironmentScanFileStatistics:
                    connectionString = _folderContext.Database.GetEnvironmentScanFileStatisticsConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.EnvironmentScanUniqueFileStatistics:
                    connectionString = _folderContext.Database.GetEnvironmentScanUniqueFileStatisticsConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.EnvironmentScanUniqueFolderStatistics:
                    connectionString = _folderContext.Database.GetEnvironmentScanUniqueFolderStatisticsConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.EnvironmentScanFileCustomData:
                    connectionString = _folderContext.Database.GetEnvironmentScanFileCustomDataConnectionString(   _settings.GetDatabaseName());
                    break;
                case DbContextLocation.EnvironmentScanEmailStatistics:
                    connectionString = _folderContext.Database.GetEnvironmentScanEmailConnectionString(_settings.GetDatabaseName());
                    break;
                case DbContextLocation.CentralHistory:
                    // Keyed by the domain database rather than the database name, so the history
                    // is shared at domain level.
                    connectionString = _folderContext.Database.GetCentralHistoryConnectionString(_settings.GetDomainDatabase(), _appId);
                    break;
                case DbContextLocation.DictionaryCache:
                    connectionString = _folderContext.Database.GetDictionaryCacheConnectionString(_settings.GetDatabaseName(), _appId);
                    break;
                case DbContextLocation.Resources:
                    connectionString = _folderContext.Database.GetResourcesConnectionString(_settings.GetDatabaseName());
                    break;
                case DbContextLocation.CentralFailedItems:
                    // Takes the domain database, the app id and the database name, so both names
                    // feed this connection string.
                    connectionString =
                        _folderContext.Database.GetCentralFailedItemsConnectionString(_settings.GetDomainDatabase(), _appId, _settings.GetDatabaseName());
                    break;
                case DbContextLocation.DomainDictionaryCache:
                    // Also keyed by the domain database, unlike DictionaryCache, which uses the
                    // database name.
                    connectionString = _folderContext.Database.GetDomainDictionaryCacheConnectionString(_settings.GetDomainDatabase(), _appId);
                    break;
                case DbContextLocation.ProcessMetrics:
                    connectionString = _folderContext.Database.GetMetricsConnectionString(_settings.GetDatabaseName());
                    break;
                // Every location in LocationsByType, plus the SecureCacheData fallback, has a case
                // above. This is reached only if a new location is mapped without a case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return connectionString;
        }

        /// <summary>
        /// Throws when the type is not exempt and the app id is null or empty. For example,
        /// InternalMailMessage with an empty app id throws, while UserStatistics passes.
        /// Environment scan types are not exempt even though their getters ignore the app id.
        /// </summary>
        private void EnsureAppId()
        {
            if (TypesWithoutAppId.Contains(_type) == false && string.IsNullOrEmpty(_appId))
            {
                throw new ArgumentException($"If we are trying to retrieve the connection string of type {_type} - I will need an app Id");
            }
        }
    }

/// <summary>
/// Plain holder of the values the DbContext constructor chain needs. Its properties read and write
/// the backing fields below directly.
/// </summary>
public class DbContextInitializeParams
    {
        private string? _databaseName;
        private string? _domainDatabase;
        private DatabaseProvider _databaseProvider;
        private string? _sqlConnectionString;
        private bool _useHybridDb;
        /// <summary>
        /// Declared non-nullable. Every constructor reaches the last constructor, which assigns it
        /// from its argument.
        /// </summary>
        private FolderContext _folderContext = null!;
        private bool _encryptSecureData;

        /// <summary>
        /// Takes the arguments in another order with defaults and forwards them to the last
        /// constructor. The connection string and domain database default to empty strings, not
        /// null.
        /// </summary>
        public DbContextInitializeParams(string? database, FolderContext folderContext, DatabaseProvider databaseProvider, string? sqlConnectionString = "",
            bool encryptSecureData = false, string? domainDatabase = "", bool useHybridDb = false) : this(database, domainDatabase, databaseProvider, sqlConnectionString,
            useHybridDb, folderContext, encryptSecureData)
        {
        }

        /// <summary>
        /// Maps the configuration onto the parameters: ApplicationName becomes the database name,
        /// ImportDomain the domain database, and StorageContext the folder context.
        /// </summary>
        public DbContextInitializeParams(Configuration config) : this(config.ApplicationName, config.ImportDomain, config.DatabaseProvider, 
            config.SqlConnectionString, config.UseHybridDb, config.StorageContext, config.EncryptSecureData)
        {
        }

        /// <summary>
        /// The constructor the other two end in. It assigns every property, so no value is left at
        /// its default.
        /// </summary>
        public DbContextInitializeParams(string? database, string? domainDatabase, DatabaseProvider databaseProvider,  string?  sqlConnectionString, 
            bool useHybridDb, FolderContext folderContext, bool encryptSecureData)
        {
            DatabaseName = database;
            DomainDatabase = domainDatabase;
            SqlConnectionString = sqlConnectionString;
            UseHybridDb = useHybridDb;
            FolderContext = folderContext;
            EncryptSecureData = encryptSecureData;
            DatabaseProvider = databaseProvider;
        }

        public string? DatabaseName
        {
            get => _databaseName;
            set => _databaseName = value;
        }

        public string? DomainDatabase
        {
            get => _domainDatabase;
            set => _domainDatabase = value;
        }

        public DatabaseProvider DatabaseProvider
        {
            get => _databaseProvider;
            set => _databaseProvider = value;
        }

        public string? SqlConnectionString
        {
            get => _sqlConnectionString;
            set => _sqlConnectionString = value;
        }

        public bool UseHybridDb
        {
            get => _useHybridDb;
            set => _useHybridDb = value;
        }

        /// <summary>
        /// Folder context whose Database getters build the local SQLite connection strings.
        /// </summary>
        public FolderContext FolderContext
        {
            get => _folderContext;
            set => _folderContext = value;
        }

        public bool EncryptSecureData
        {
            get => _encryptSecureData;
            set => _encryptSecureData = value;
        }


    }
}
