/*
 * Moves item results into storage. SaveItemResultCache writes one result, and when the run is
 * multi-server or in MaaS mode it holds a per-user named mutex while doing so. SaveToDbAccess
 * takes that same per-user mutex to drain each user's cached result file. It then appends the
 * in-memory pending results and bulk-inserts everything into the working document. Failed results
 * also pass their failed items to the injected failed-items provider. A shared counter records
 * consecutive failed bulk writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.FailedItems;
using NLog;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ItemResultManager
    {
        private static readonly Logger Logger = LogManager.GetLogger("[ItemResultManager]");

        private static readonly object LockObject = new object();

        private static readonly List<ItemResultExportFailure> CachedExportFailures = new List<ItemResultExportFailure>();

        private static readonly List<ItemResultImportFailure> CachedImportFailures = new List<ItemResultImportFailure>();

        private static readonly List<ItemResultExportSuccess> CachedExportSuccess = new List<ItemResultExportSuccess>();

        private static readonly List<ItemResultImportSuccess> CachedImportSuccess = new List<ItemResultImportSuccess>();

        /// <summary>
        /// Goes up by one for each failed SaveToDbAccess pass and back to zero after a successful
        /// one. It is only changed through Interlocked.
        /// </summary>
        private static int _failedDbWrites = 0;

        /// <summary>
        /// Filled lazily by the FailedItemsProvider property on first use.
        /// </summary>
        private static IFailedItemsProvider _failedItemsProvider = null;

        /// <summary>
        /// The lock key is the same one SaveToDbAccess uses. A single save therefore cannot overlap
        /// that user's cache file being read and cleared. Either way, the return value is whatever
        /// dbAccess.Save reports.
        /// </summary>
        public static bool SaveItemResultCache(Configuration configuration, IDbAccess dbAccess, ItemResult result)
        {
            if (configuration.MultiServerMigration || MigrationModeResolver.IsMaasMigrationMode)
            {
                return MutexLocker.LockAndExecute(() => dbAccess.Save(result), Key(configuration, result.UserId));
            }

            return dbAccess.Save(result);
        }

        /// <summary>
        /// There is no separator between the parts: application "App" with user "u1" gives
        /// "ITEMRESULT-Appu1".
        /// </summary>
        private static string Key(Configuration configuration, string userId)
        {
            return "ITEMRESULT-" + configuration.ApplicationName + userId;
        }

        /// <summary>
        /// Drains each user's success or failure cache file, depending on isSuccess, and adds the
        /// pending list. It writes the combined list to the working document as TU. It returns an
        /// empty list on success. On failure it either rethrows or returns everything it collected,
        /// so the caller still holds those results.
        /// </summary>
        private static List<T> SaveToDbAccess<T, TU>(Configuration configuration, IEnumerable<string> userIds, List<T> pending, bool rethrow, bool isSuccess) where T : ItemResult, new()
        {
            var res = new List<T>();

            try
            {
                foreach (var i in userIds)
                {
                    var fileName = i;

                    MutexLocker.LockAndExecute(() =>
                    {
                        string itemName = isSuccess
                            ? configuration.StorageContext.Database.GetItemResultSuccessCacheLocation(configuration.ApplicationName, fileName)
                            : configuration.StorageContext.Database.GetItemResultFailureCacheLocation(configuration.ApplicationName, fileName);

                        // A user with no cache file adds nothing and is skipped quietly.
                        if (System.IO.File.Exists(itemName))
                        {
                            var dbAccess = DbAccessFactory.Create(configuration, typeof(T), fileName, true, false, false);
                            res.AddRange(dbAccess.GetObjects<T>());
                            // The file's entries are cleared as soon as they are read, before the
                            // bulk insert. If the insert later fails, those entries exist only in
                            // the returned list.
                            dbAccess.Clear();
                        }
                    }, Key(configuration, fileName));
                }

                if (pending.Count > 0)
                {
                    Logger.Debug("Adding {0} {1}s from memory, to the export collection", pending.Count, typeof(T).Name);
                    res.AddRange(pending);
                }

                if (res.Count > 0)
                {
                    Logger.Debug("Writing {0} {1}s, including in memory object", res.Count, typeof(T).Name);
                    IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(TU), XmlDocumentDbAccess.WorkingDocument, true, true, false);
                    var entries = new List<Dictionary<string, object>>();
                    foreach (var r in res)
                    {
                        entries.Add(r.AsDictionary());
                    }
                    dbAccess.BulkInsert(entries);

                    // Only the failure pass forwards failed items. Results whose FailedItem is
                    // null are filtered out first.
                    if (!isSuccess)
                        FailedItemsProvider.FromSqlite(configuration, res.Where(x => (x as ItemResult)?.FailedItem != null).Select(x => x.FailedItem).ToList());

                    Logger.Debug("Write successful");
                }

                // The pending list is emptied only after every step succeeded. If an exception
                // occurs, its items stay in pending and also appear in the returned list.
                pending.Clear();
                Interlocked.Exchange(ref _failedDbWrites, 0);
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _failedDbWrites);
                Logger.Warn("Error writing {0} entries to database as result of {1}", res.Count, ex.Message);

                // With rethrow false, the collected results are returned so the caller can keep
                // them; the counter has already been raised.
                if (rethrow) throw;

                return res;
            }

            return new List<T>();
        }

        /// <summary>
        /// Resolves IFailedItemsProvider from the DI container on first access and reuses that
        /// instance afterwards.
        /// </summary>
        private static IFailedItemsProvider FailedItemsProvider => _failedItemsProvider ?? (_failedItemsProvider = DIProvider.Resolve<IFailedItemsProvider>());
    }
}
