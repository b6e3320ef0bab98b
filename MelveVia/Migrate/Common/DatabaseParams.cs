/*
 * Builds SQLite file paths and System.Data.SQLite connection strings for per-application,
 * per-domain and per-user databases. A path joins a FolderContext folder, a folder part constant,
 * a fixed file prefix, the user name passed through StringUtil.SanitiseUserId, and an extension. A
 * connection string fills the {0} slot of one of three templates with such a path, and some
 * methods first append ";encrypt=true" to the template. Most connection string methods call the
 * matching Location method, which can also be used alone to find the file.
 */
using MelveVia.Grpc.Common;
using System;

namespace MelveVia.Migrate.Common
{
    public class DatabaseParams
    {
        /// <summary>
        /// Format strings whose {0} receives the sanitised user name; GetCentralHistoryLocation and
        /// GetCentralFailedItemLocation use them.
        /// </summary>
        public const string DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT = "domain-migration-history-{0}.db3";
        public const string DOMAIN_CONFIGURATION_FAILED_ITEM_SQLITE_FILE_NAME_FORMAT = "failed-items-{0}.db3";
        /// <summary>
        /// Combined with "e5-" in GetFileDataConnectionString to give names such as
        /// e5-file-data-&lt;user&gt;.db3.
        /// </summary>
        public const string FILE_DATA = "file-data-";

        /// <summary>
        /// Stored as given; every path method reads its folders from it.
        /// </summary>
        private readonly FolderContext _folderContext;

        public DatabaseParams(FolderContext folderContext)
        {
            _folderContext = folderContext;
        }

        /// <summary>
        /// Default template: SQLite does not wait for disk syncs (Synchronous=Off), pooling is on,
        /// and the rollback journal file is kept between transactions (Persist) instead of deleted.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Persist";
            }
        }

        /// <summary>
        /// Same as ConnectionString but with Journal Mode=Off, so no rollback journal is written.
        /// The unique-item scan databases use it, and the link-mapping cache repeats it as a
        /// literal.
        /// </summary>
        public string ConnectionStringEnvironmentScanUniqueItems
        {
            get
            {
                return "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Off";
            }
        }

        /// <summary>
        /// Statistics template: write-ahead logging with Normal sync lets readers run while a
        /// writer appends. It also sets a larger page cache, 4096-byte pages, and a busy timeout so
        /// a locked database is waited on instead of failing at once.
        /// </summary>
        public string StatsConnectionString
        {
            get
            {
                return "Data Source={0};Synchronous=Normal;Pooling=True;Journal Mode=Wal;Cache Size=20000;Page Size=4096;BusyTimeout=30000;";
            }
        }

        public string GetHistoryCacheConnectionString(string appName, string userName)
        {
            // Rejects null or empty userName before any path is built; GetHistoryConnectionString
            // and GetResultsConnectionString make the same check.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            return string.Format(ConnectionString, GetHistoryCacheLocation(appName, userName));
        }

        public string GetCentralHistoryConnectionString(string importDomain, string userName)
        {
            ThrowIf.Argument.IsEmpty(importDomain, nameof(importDomain));
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));
            return string.Format(ConnectionString, GetCentralHistoryLocation(importDomain, userName));
        }

        public string GetCentralFailedItemsConnectionString(string importDomain, string userName, string configurationId)
        {
            ThrowIf.Argument.IsEmpty(importDomain, nameof(importDomain));
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
            return string.Format(ConnectionString, GetCentralFailedItemLocation(importDomain, userName, configurationId));
        }

        public string GetDocumentRecordConnectionString(string appName, string userName, bool persistent = false)
        {
            return string.Format(ConnectionString, GetDocumentRecordCacheLocation(appName, userName, persistent));
        }

        public string GetCentralisedObjectConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetCentralisedObjectCacheLocation(appName, userName));
        }

        public string GetItemResultFailureConnectionString(string appName, string userId)
        {
            return string.Format(ConnectionString, GetItemResultFailureCacheLocation(appName, userId));

        }

        public string GetItemResultSuccessCacheLocation(string appName, string userName)
        {
            // Pieces are joined by plain concatenation with no separator added, e.g. app folder +
            // DataFolderPart + "success-migration-results-cache-" + sanitised user + ".db3". Any
            // path separators must therefore come from the FolderContext strings.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "success-migration-results-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetItemResultSuccessConnectionString(string appName, string userId)
        {
            return string.Format(ConnectionString, GetItemResultSuccessCacheLocation(appName, userId));
        }

        public string GetFailedItemRetryConnectionString(string appName, string userId)
        {
            return string.Format(ConnectionString, GetFailedItemRetryCacheLocation(appName, userId));
        }

        public string GetDataCacheConnectionString(string appName, string userName)
        {
            // The option is appended to the template before formatting, so the path still fills
            // {0}. The result is Data Source=<path>;Synchronous=Off;Pooling=True;Journal
            // Mode=Persist;encrypt=true.
            return string.Format(ConnectionString + ";encrypt=true", GetDataCacheLocation(appName, userName));
        }

        public string GetDataCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDataConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString + ";encrypt=true", GetDataLocation(appName, userName));
        }

        public string GetDataLocation(string appName, string userName)
        {
            // Differs from GetDataCacheLocation only by the "a-" in the prefix, giving a second
            // encrypted file in the same Data folder.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-cache-a-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetHistoryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-history-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetCentralHistoryLocation(string domainName, string userName)
        {
            // Lives under the domain history folder instead of an application folder, so every
            // caller with the same domain and user resolves the same file.
            return _folderContext.GetDomainHistoryFolder(domainName) + string.Format(DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT, StringUtil.SanitiseUserId(userName));
        }

        public string GetCentralFailedItemLocation(string domainName, string userName, string configurationId)
        {
            // The configuration id selects the folder and the user selects the file, so each
            // configuration keeps a separate failed-items file per user.
            return _folderContext.GetDomainFailedItemFolder(domainName, configurationId) + string.Format(DOMAIN_CONFIGURATION_FAILED_ITEM_SQLITE_FILE_NAME_FORMAT, StringUtil.SanitiseUserId(userName));
        }

        public string GetDictionaryCacheConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString + ";encrypt=true", GetObjectCacheLocation(appName, userName));
        }

        public string GetObjectCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDomainDictionaryCacheConnectionString(string domainName, string userName)
        {
            return string.Format(ConnectionString + ";encrypt=true", GetDomainObjectCacheLocation(domainName, userName));
        }

        public string GetDomainObjectCacheLocation(string domainName, string userName)
        {
            // Uses the domain static folder plus a fixed prefix; unlike the application paths, no
            // folder part constant is appended.
            return _folderContext.GetDomainStaticFolder(domainName) + "e5-static-migration-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetObjectBinaryCacheConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetObjectBinaryCacheLocation(appName, userName));
        }

        public string GetLinkMappingCacheConnectionString(string appName, string name)
        {
            ThrowIf.Argument.IsEmpty(appName, nameof(appName));
            ThrowIf.Argument.IsEmpty(name, nameof(name));
            // Uses the journal-less settings as a literal; the file name is the sanitised name
            // alone, with no prefix.
            return string.Format("Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Off", GetLinkMappingCacheLocation(appName, name));
        }

        public string GetLinkMappingCacheLocation(string appName, string name)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + StringUtil.SanitiseUserId(name) + ".db3";
        }

        public string GetObjectBinaryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-binary-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDocumentRecordCacheLocation(string appName, string userName, bool persistent = false)
        {
            // Non-persistent caches go under the Data folder part and persistent ones under the
            // Static folder part; the file name is the same in both.
            if (!persistent)
            {
                return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "document-record-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
            }
            return _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "document-record-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetCentralisedObjectCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "centralised-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetItemResultFailureCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "failed-migration-results-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetFailedItemRetryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "failed-item-retry-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetResultsLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-results-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetTempNsfLocation(string appName, string userName)
        {
            // The only .nsf path here; SqliteCacheCleaner matches it with its *.nsf* pattern, as
            // *.db3* covers the .db3 files and their side files.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "tempnsf-" + StringUtil.SanitiseUserId(userName) + ".nsf";
        }

        public string GetAuthCacheConnectionString(string appName)
        {
            // The file name comes from FolderContext.GetAuthCacheFileName, and the template gets
            // ";encrypt=true" like the other encrypted caches.
            return string.Format(ConnectionString + ";encrypt=true", _folderContext.GetAuthCacheFileName(appName, "e5-"));
        }

        public string GetStatisticsConnectionString(string appName)
        {
            // One statistics file per application, not per user, opened with the write-ahead-log
            // template.
            var folder = _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-statistics.db3";
            return string.Format(StatsConnectionString, folder);
        }
        public string GetFolderMappingsConnectionString(string appName)
        {
            // One file per application, under the Static folder part.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "folder-mappings.db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetSystemAddressBookConnectionString(string appName)
        {
            // Uses the .sdb3 extension instead of .db3, with one file per application under the
            // Data folder part.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "system-address-book-cache.sdb3";
            return string.Format(ConnectionString, folder);
        }
        public string GetHistoryConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // Placed under the History folder part rather than Data, with one file per user.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.HistoryFolderPart + "migration-history-" + StringUtil.SanitiseUserId(userName) + ".db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetPersistentHistoryConnectionString(string appName, string userName)
        {
            // The Static folder part and persistent-history- prefix keep this file apart from the
            // Data and History files.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "persistent-history-" + StringUtil.SanitiseUserId(userName) + ".db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetFileDataConnectionString(string appName, string userName)
        {
            // "e5-" + FILE_DATA + sanitised user gives e5-file-data-<user>.db3 in the Static
            // folder part, opened with encryption.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "e5-" + FILE_DATA + StringUtil.SanitiseUserId(userName) + ".db3";
            return string.Format(ConnectionString + ";encrypt=true", folder);
        }

        public string GetResultsConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // Builds the same path as GetResultsLocation, after rejecting an empty user.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-results-" + StringUtil.SanitiseUserId(userName) + ".db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetEnvironmentScanConnectionString(string appName)
        {
            // Scan databases are per application, with fixed names under their own scan folder
            // parts.
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanDataFolderPart + "environment-scan-data.db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetEnvironmentScanFileStatisticsConnectionString(string appName)
        {
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-file-statistics.db3";
            return string.Format(ConnectionString, folder);
        }

        /// <summary>
        /// Uses fewer concurrency features for db
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public string GetEnvironmentScanUniqueFileStatisticsConnectionString(string appName)
        {
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-unique-file-statistics.db3";
            return string.Format(ConnectionStringEnvironmentScanUniqueItems, folder);
        }

        /// <summary>
        /// Uses fewer concurrency features for db
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public string GetEnvironmentScanUniqueFolderStatisticsConnectionString(string appName)
        {
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-unique-folder-statistics.db3";
            return string.Format(ConnectionStringEnvironmentScanUniqueItems, folder);
        }

        public string GetEnvironmentScanFileCustomDataConnectionString(string appName)
        {
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-custom-data.db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetEnvironmentScanEmailConnectionString(string appName)
        {
            string folder = _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-email-statistics.db3";
            return string.Format(ConnectionString, folder);
        }

        public string GetResourcesConnectionString(string database)
        {
            ThrowIf.Argument.IsEmpty(database, nameof(database));
            // The name is appended as given, without SanitiseUserId, e.g. "lookup" gives
            // <resources folder>lookup.db3.
            return string.Format(ConnectionString, _folderContext.GetResourcesFolder() + database + ".db3");
        }

        public string GetMetricsConnectionString(string database)
        {
            ThrowIf.Argument.IsEmpty(database, nameof(database));
            // The database argument serves as an application name, so each application gets one
            // metrics.db3 in its Data folder part.
            string metricsFolder = _folderContext.GetApplicationFolder(database) + FolderContext.DataFolderPart;
            return string.Format(ConnectionString, metricsFolder + "metrics.db3");
        }
    }
}
