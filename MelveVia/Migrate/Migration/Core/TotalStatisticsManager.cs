/*
 * Keeps one shared statistics object per application name in a process-wide cache and moves
 * statistics between the local data store, Redis and a separate save target. In single-server runs
 * callers get the cached instance and load it from the store. In multi-server runs each slave
 * writes its loaded counters as JSON into one Redis hash field named by its slave id, and readers
 * sum all fields into a fresh object. Clear wipes that hash on the non-slave side and swaps in a
 * zeroed cached instance, and a lock serialises cache creation and replacement.
 */
using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Static, so the cache and the lock are shared by every caller in the process.
    /// </summary>
    public static class TotalStatisticsManager
    {
        private static readonly Logger Logger = LogManager.GetLogger("TotalStatisticsManager");
        /// <summary>
        /// Keyed by Configuration.ApplicationName; two configurations with the same name share one
        /// instance, and the dbAccess passed when that instance was created is the one it keeps.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TotalStatistics> TotalStatisticsDictionary =
            new ConcurrentDictionary<string, TotalStatistics>();

        /// <summary>
        /// Guards GetOrAdd and Clear's check-then-replace so a replacement cannot interleave with a
        /// creation for the same name.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Returns the cached instance without loading it, so its counters are whatever this
        /// process has accumulated since creation or the last Clear.
        /// </summary>
        public static TotalStatistics GetInstance(Configuration configuration, IDbAccess dbAccess = null)
        {
            return GetTotalStatisticsInternal(configuration, dbAccess);
        }

        /// <summary>
        /// In multi-server mode the cached instance is still created, but the return value is a new
        /// object summed from Redis; it is not the cached instance, and changes to it do not reach
        /// the cache. Otherwise the cached instance is refreshed from the store and returned.
        /// </summary>
        public static TotalStatistics GetAndLoadInstance(Configuration configuration)
        {
            var statistics = GetTotalStatisticsInternal(configuration);
            if (configuration.MultiServerMigration)
            {
                statistics = GetStatisticsFromRedis(configuration);
            }
            else
            {
                statistics.Load();
            }

            return statistics;
        }

        public static void Clear(Configuration configuration)
        {
            // Only the non-slave side deletes the shared Redis hash; slaves only reset their local
            // cache below.
            if (configuration.MultiServerMigration && !configuration.SlaveSide)
            {
                ClearStatisticsFromRedis(configuration);
            }

            // The cached instance is replaced only when one already exists. Code that still holds
            // the old object keeps its old counters, and no stored record is reset here.
            lock (_lockObject)
            {
                if (TotalStatisticsDictionary.ContainsKey(configuration.ApplicationName))
                {
                    TotalStatisticsDictionary[configuration.ApplicationName] =
                        new TotalStatistics(configuration);
                }
            }
        }

        private static void ClearStatisticsFromRedis(Configuration configuration)
        {
            var multex = RedisConnectionHelper.GetCachedConnection(configuration, "TotalStatisticsManager", null);
            var database = multex.GetDatabase(RedisDatabase.Statistics);
            // Deletes the whole hash, removing every slave's entry at once; if the key does not
            // exist the delete simply removes nothing.
            database.KeyDelete(GetStatisticsKeyFromConfiguration(configuration));
        }

        /// <summary>
        /// Loads the cached instance from the store first, so the JSON reflects persisted counts,
        /// then writes it under this slave's field. A later call overwrites that field rather than
        /// adding to it. The computed members carry JsonIgnore, so only Id, the counters and the
        /// sizes are serialized.
        /// </summary>
        public static void SendTotalStatisticsToRedis(Configuration configuration, string slaveId)
        {
            var totalStatistics = GetInstance(configuration);
            totalStatistics.Load();
            var multex = RedisConnectionHelper.GetCachedConnection(configuration, "TotalStatisticsManager", null);
            var database = multex.GetDatabase(RedisDatabase.Statistics);

            RetryHelper.GetDefault().Execute(() =>
            {
                return database.HashSet(GetStatisticsKeyFromConfiguration(configuration), slaveId, JsonConvert.SerializeObject(totalStatistics));
            }, "SendStatusToRedis");
        }

        /// <summary>
        /// For ApplicationName "Mig1" this gives "Mig1_statistics"; writer, reader and Clear all
        /// derive the key here, so they always agree.
        /// </summary>
        private static string GetStatisticsKeyFromConfiguration(Configuration configuration)
        {
            return configuration.ApplicationName + "_statistics";
        }

        /// <summary>
        /// Sums every slave's entry field by field; two entries whose EmailExportSuccess is 10 and
        /// 5 give a result of 15. A missing key makes HashGetAll return an empty array and so an
        /// all-zero result. Only the properties listed below are summed, so a new counter must also
        /// be added here or it is dropped from multi-server totals.
        /// </summary>
        public static TotalStatistics GetStatisticsFromRedis(Configuration configuration)
        {
            var multex = RedisConnectionHelper.GetCachedConnection(configuration, "TotalStatisticsManager", null);
            var database = multex.GetDatabase(RedisDatabase.Statistics);

            // Parameterless, so the aggregate has no data access and is not placed in the cache.
            var result = new TotalStatistics();

            var results = RetryHelper.GetDefault().Execute<HashEntry[]>(() =>
            {
                return database.HashGetAll(GetStatisticsKeyFromConfiguration(configuration));
            }, "GetStatusFromRedis");

            foreach (var value in results)
            {
                try
                {
                    // The entry is the JSON written by SendTotalStatisticsToRedis; RedisValue
                    // converts implicitly to the string JsonConvert expects.
                    var serverTotals = JsonConvert.DeserializeObject<TotalStatistics>(value.Value);
                    result.AppointmentExportFailure = result.AppointmentExportFailure + serverTotals.AppointmentExportFailure;
                    result.AppointmentExportSuccess = result.AppointmentExportSuccess + serverTotals.AppointmentExportSuccess;
                    result.AppointmentImportFailure = result.AppointmentImportFailure + serverTotals.AppointmentImportFailure;
                    result.AppointmentImportSuccess = result.AppointmentImportSuccess + serverTotals.AppointmentImportSuccess;
                    result.ContactExportFailure = result.ContactExportFailure + serverTotals.ContactExportFailure;
                    result.ContactExportSuccess = result.ContactExportSuccess + serverTotals.ContactExportSuccess;
                    result.ContactImportFailure = result.ContactImportFailure + serverTotals.ContactImportFailure;
                    result.ContactImportSuccess = result.ContactImportSuccess + serverTotals.ContactImportSuccess;
                    result.DocumentExportFailure = result.DocumentExportFailure + serverTotals.DocumentExportFailure;
                    result.DocumentExportSuccess = result.DocumentExportSuccess + serverTotals.DocumentExportSuccess;
                    result.DocumentImportFailure = result.DocumentImportFailure + serverTotals.DocumentImportFailure;
                    result.DocumentImportSuccess = result.DocumentImportSuccess + serverTotals.DocumentImportSuccess;
                    result.EmailExportFailure = result.EmailExportFailure + serverTotals.EmailExportFailure;
                    result.EmailExportSuccess = result.EmailExportSuccess + serverTotals.EmailExportSuccess;
                    result.EmailImportFailure = result.EmailImportFailure + serverTotals.EmailImportFailure;
                    result.EmailImportSuccess = result.EmailImportSuccess + serverTotals.EmailImportSuccess;
                    result.GroupExportFailure = result.GroupExportFailure + serverTotals.GroupExportFailure;
                    result.GroupExportSuccess = result.GroupExportSuccess + serverTotals.GroupExportSuccess;
                    result.GroupImportFailure = result.GroupImportFailure + serverTotals.GroupImportFailure;
                    result.GroupImportSuccess = result.GroupImportSuccess + serverTotals.GroupImportSuccess;
                    result.NoteExportFailure = result.NoteExportFailure + serverTotals.NoteExportFailure;
                    result.NoteExportSuccess = result.NoteExportSuccess + serverTotals.NoteExportSuccess;
                    result.NoteImportFailure = result.NoteImportFailure + serverTotals.NoteImportFailure;
                    result.NoteImportSuccess = result.NoteImportSuccess + serverTotals.NoteImportSuccess;
                    result.OtherExportFailure = result.OtherExportFailure + serverTotals.OtherExportFailure;
                    result.OtherExportSuccess = result.OtherExportSuccess + serverTotals.OtherExportSuccess;
                    result.OtherImportFailure = result.OtherImportFailure + serverTotals.OtherImportFailure;
                    result.OtherImportSuccess = result.OtherImportSuccess + serverTotals.OtherImportSuccess;
                    result.TaskExportFailure = result.TaskExportFailure + serverTotals.TaskExportFailure;
                    result.TaskExportSuccess = result.TaskExportSuccess + serverTotals.TaskExportSuccess;
                    result.TaskImportFailure = result.TaskImportFailure + serverTotals.TaskImportFailure;
                    result.TaskImportSuccess = result.TaskImportSuccess + serverTotals.TaskImportSuccess;
                    result.GroupMemberExportSuccess = result.GroupMemberExportSuccess + serverTotals.GroupMemberExportSuccess;
                    result.GroupMemberExportFailure = result.GroupMemberExportFailure + serverTotals.GroupMemberExportFailure;
                    result.GroupMemberImportSuccess = result.GroupMemberImportSuccess + serverTotals.GroupMemberImportSuccess;
                    result.GroupMemberImportFailure = result.GroupMemberImportFailure + serverTotals.GroupMemberImportFailure;
                    result.ChatMessageExportSuccess = result.ChatMessageExportSuccess + serverTotals.ChatMessageExportSuccess;
                    result.ChatMessageExportFailure = result.ChatMessageExportFailure + serverTotals.ChatMessageExportFailure;
                    result.ChatMessageImportSuccess = result.ChatMessageImportSuccess + serverTotals.ChatMessageImportSuccess;
                    result.ChatMessageImportFailure = result.ChatMessageImportFailure + serverTotals.ChatMessageImportFailure;
                    result.SiteMetadataExportSuccess = result.SiteMetadataExportSuccess + serverTotals.SiteMetadataExportSuccess;
                    result.SiteMetadataExportFailure = result.SiteMetadataExportFailure + serverTotals.SiteMetadataExportFailure;
                    result.SiteMetadataImportSuccess = result.SiteMetadataImportSuccess + serverTotals.SiteMetadataImportSuccess;
                    result.SiteMetadataImportFailure = result.SiteMetadataImportFailure + serverTotals.SiteMetadataImportFailure;
                    // Sizes add up as long, while the item counters above add up as int.
                    result.SizeExported = result.SizeExported + serverTotals.SizeExported;
                    result.SizeImported = result.SizeImported + serverTotals.SizeImported;
                }
                catch (Exception ex)
                {
                    // An unreadable entry is logged with its slave field name and raw JSON and
                    // then rethrown, so no partial sum is returned.
                    Logger.Error(ex, "TotalStatisticsManager.GetStatusFromRedis: {0}: {1}", value.Name, value.Value);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// The new TotalStatistics argument is built before GetOrAdd runs, so every call constructs
        /// one, and without dbAccess asks the factory for a data access, even when an instance is
        /// already cached; only the first instance per name is stored.
        /// </summary>
        private static TotalStatistics GetTotalStatisticsInternal(Configuration configuration, IDbAccess dbAccess = null)
        {
            lock (_lockObject)
            {
                return TotalStatisticsDictionary.GetOrAdd(configuration.ApplicationName,
                    new TotalStatistics(configuration, dbAccess));
            }
        }

        /// <summary>
        /// Uses its own data access from the factory rather than the instance's, so it can save any
        /// TotalStatistics, including a Redis aggregate that has none.
        /// </summary>
        public static void SaveStatisticsToSqlServer(Configuration configuration, TotalStatistics totalStatistics)
        {
            var dbAccess = DbAccessFactory.Create(configuration, typeof(TotalStatistics), null, true, true, false);
            dbAccess.Save(totalStatistics);
        }
    }
}
