/*
 * Deletes the SQLite cache files kept for one import name, choosing which files by whether the
 * migration is starting or ending. Each deletion goes through CleanupNamedCacheFiles and
 * DeleteFile, which clears connection pools and then removes the database file along with its
 * -shm, -wal and -journal companions. Errors are logged as warnings and swallowed, both per file
 * and for the whole run, so a failed delete is not thrown to the caller.
 */
using System;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class CacheCleaner
    {
        /// <summary>
        /// The capability of the logger instance.
        /// </summary>
        private static readonly Logger LOG = LogManager.GetLogger(nameof(CacheCleaner));

        /// <summary>
        /// Clean up any cache files
        /// </summary>
        /// <param name="configuration">The config instance.</param>
        /// <param name="importName">
        /// The user id trying to start / control logical server.
        /// Used for cache file names
        /// </param>
        /// <param name="startup"></param>
        public static void CleanupCacheFiles(Configuration configuration, string importName, bool startup)
        {
            // The argument checks sit outside the try, so a null configuration or an empty import
            // name throws to the caller instead of being logged.
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            Common.ThrowIf.Argument.IsEmpty(importName, nameof(importName));

            try
            {
                LOG.Trace("CleanupCacheFiles - User = {0}, startup = {1}", importName, startup);

                CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDataCacheLocation(configuration.ApplicationName, importName), importName);

                CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDataLocation(configuration.ApplicationName, importName), importName);

                CleanupNamedCacheFiles(configuration.StorageContext.Database.GetObjectCacheLocation(configuration.ApplicationName, importName), importName);

                // These should only be cleared at the start of the migration and not at the end
                if (startup)
                {
                    // At startup the document record, centralised object, item failure and history
                    // caches are removed with retries, so a file that is held only briefly can
                    // still be deleted within the retry policy.
                    CleanupNamedCacheFiles(configuration.StorageContext.Database.GetDocumentRecordCacheLocation(configuration.ApplicationName, importName), importName, true);

                    CleanupNamedCacheFiles(configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName, importName), importName, true);

                    CleanupNamedCacheFiles(configuration.StorageContext.Database.GetItemResultFailureCacheLocation(configuration.ApplicationName, importName), importName, true);

                    CleanupNamedCacheFiles(configuration.StorageContext.Database.GetHistoryCacheLocation(configuration.ApplicationName, importName), importName, true);
                }
                else
                {
                    // At the end of a run only the failed item retry cache is removed, and the
                    // four startup-only caches stay in place.
                    CleanupNamedCacheFiles(configuration.StorageContext.Database.GetFailedItemRetryCacheLocation(configuration.ApplicationName, importName), importName);
                }

                // The temp NSF file is removed directly, without the pool clearing or
                // companion-file removal that DeleteFile does.
                Common.SafeFileUtils.RemoveFileSafe(configuration.StorageContext.Database.GetTempNsfLocation(configuration.ApplicationName, importName));
            }
            catch (Exception ex)
            {
                LOG.Warn($"Problem cleaning up cache file. [{ex.Message}]");
            }
        }

        public static void CleanupNamedCacheFiles(string location, string userId, bool useRetryExecuter = false)
        {
            try
            {
                if (useRetryExecuter)
                {
                    // Each attempt reruns DeleteFile under the default retry policy. The message
                    // names the user, and an exception still thrown after the last attempt is
                    // caught below.
                    MelveVia.Migrate.Common.RetryHelper.GetDefault().Execute(() =>
                    {
                        DeleteFile(location);
                    }, "RETRY: CleanupNamedCacheFiles - Remove File: " + userId);
                }
                else
                {
                    DeleteFile(location);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Problem cleaning up cache file. [{ex.Message}]");
            }
        }

        private static void DeleteFile(string cacheLoc)
        {
            // A missing main file skips everything, including the pool clearing and any companion
            // files left beside it.
            if (File.Exists(cacheLoc))
            {
                DatabaseCreator.SQLiteClearAllPools();

                Common.SafeFileUtils.RemoveFileSafe(cacheLoc);
                Common.SafeFileUtils.RemoveFileSafe(cacheLoc + "-shm");
                Common.SafeFileUtils.RemoveFileSafe(cacheLoc + "-wal");
                Common.SafeFileUtils.RemoveFileSafe(cacheLoc + "-journal");
            }
        }
    }
}
