using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// One cached TotalStatistics per ApplicationName for the whole process. In multi-server mode,
    /// each server publishes its totals as one field of a shared Redis hash, and readers sum those
    /// fields.
    /// </summary>
    public static class TotalStatisticsManager
    {
        private static readonly Logger Logger = LogManager.GetLogger("TotalStatisticsManager");
        private static readonly ConcurrentDictionary<string, TotalStatistics> TotalStatisticsDictionary =
            new ConcurrentDictionary<string, TotalStatistics>();

        private static readonly object _lockObject = new object();

        /// <summary>
        /// The dbAccess argument only takes effect on the first call for an application name; after
        /// that the cached instance is returned and the argument is ignored.
        /// </summary>
        public static TotalStatistics GetInstance(Configuration configuration, IDbAccess dbAccess = null)
        {
            return GetTotalStatisticsInternal(configuration, dbAccess);
        }

        public static TotalStatistics GetAndLoadInstance(Configuration configuration)
        {
            var statistics = GetTotalStatisticsInternal(configuration);
            // In multi-server mode the result is a fresh merged object, not the cached instance.
            // It has no database access, so callers must not call Increment methods on it.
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
            // Only the side that is not a slave deletes the shared hash, so a slave resetting
            // itself does not wipe the other servers' published totals.
            if (configuration.MultiServerMigration && !configuration.SlaveSide)
            {
                ClearStatisticsFromRedis(configuration);
            }

            lock (_lockObject)
            {
                // The cached instance is replaced only if one exists. Holders of the old reference
                // keep updating the old object, and the stored database row is not reset here.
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
            database.KeyDelete(GetStatisticsKeyFromConfiguration(configuration));
        }

        public static void SendTotalStatisticsToRedis(Configuration configuration, string slaveId)
        {
            var totalStatistics = GetInstance(configuration);
            // Reloads from the database before publishing, so Redis gets the persisted totals, not
            // just what this process counted in memory.
            totalStatistics.Load();
            var multex = RedisConnectionHelper.GetCachedConnection(configuration, "TotalStatisticsManager", null);
            var database = multex.GetDatabase(RedisDatabase.Statistics);

            RetryHelper.GetDefault().Execute(() =>
            {
                // Each slave writes one field keyed by its id, so sending again overwrites that
                // slave's previous snapshot instead of adding to it. Repeated sends do not
                // double-count.
                return database.HashSet(GetStatisticsKeyFromConfiguration(configuration), slaveId, JsonConvert.SerializeObject(totalStatistics));
            }, "SendStatusToRedis");
        }

        private static string GetStatisticsKeyFromConfiguration(Configuration configuration)
        {
            return configuration.ApplicationName + "_statistics";
        }

        public static TotalStatistics GetStatisticsFromRedis(Configuration configuration)
        {
            var multex = RedisConnectionHelper.GetCachedConnection(configuration, "TotalStatisticsManager", null);
            var database = multex.GetDatabase(RedisDatabase.Statistics);

            var result = new TotalStatistics();

            var results = RetryHelper.GetDefault().Execute<HashEntry[]>(() =>
            {
                return database.HashGetAll(GetStatisticsKeyFromConfiguration(configuration));
            }, "GetStatusFromRedis");

            // An empty or missing hash yields zero entries and so an all-zero result.
            foreach (var value in results)
            {
                try
                {
                    // JsonIgnore on the derived properties means only raw counters travel; totals
                    // and percentages are recomputed from the merged sums.
                    var tmp = JsonConvert.DeserializeObject<TotalStatistics>(value.Value);
                    // Every counter must be listed here. A field missing from this list is
                    // silently dropped from the multi-server total.
                    result.AppointmentExportFailure = result.AppointmentExportFailure + tmp.AppointmentExportFailure;
                    result.AppointmentExportSuccess = result.AppointmentExportSuccess + tmp.AppointmentExportSuccess;
                    result.AppointmentImportFailure = result.AppointmentImportFailure + tmp.AppointmentImportFailure;
                    result.AppointmentImportSuccess = result.AppointmentImportSuccess + tmp.AppointmentImportSuccess;
                    result.ContactExportFailure = result.ContactExportFailure + tmp.ContactExportFailure;
                    result.ContactExportSuccess = result.ContactExportSuccess + tmp.ContactExportSuccess;
                    result.ContactImportFailure = result.ContactImportFailure + tmp.ContactImportFailure;
                    result.ContactImportSuccess = result.ContactImportSuccess + tmp.ContactImportSuccess;
                    result.DocumentExportFailure = result.DocumentExportFailure + tmp.DocumentExportFailure;
                    result.DocumentExportSuccess = result.DocumentExportSuccess + tmp.DocumentExportSuccess;
                    result.DocumentImportFailure = result.DocumentImportFailure + tmp.DocumentImportFailure;
                    result.DocumentImportSuccess = result.DocumentImportSuccess + tmp.DocumentImportSuccess;
                    result.EmailExportFailure = result.EmailExportFailure + tmp.EmailExportFailure;
                    result.EmailExportSuccess = result.EmailExportSuccess + tmp.EmailExportSuccess;
                    result.EmailImportFailure = result.EmailImportFailure + tmp.EmailImportFailure;
                    result.EmailImportSuccess = result.EmailImportSuccess + tmp.EmailImportSuccess;
                    result.GroupExportFailure = result.GroupExportFailure + tmp.GroupExportFailure;
                    result.GroupExportSuccess = result.GroupExportSuccess + tmp.GroupExportSuccess;
                    result.GroupImportFailure = result.GroupImportFailure + tmp.GroupImportFailure;
                    result.GroupImportSuccess = result.GroupImportSuccess + tmp.GroupImportSuccess;
                    result.NoteExportFailure = result.NoteExportFailure + tmp.NoteExportFailure;
                    result.NoteExportSuccess = result.NoteExportSuccess + tmp.NoteExportSuccess;
                    result.NoteImportFailure = result.NoteImportFailure + tmp.NoteImportFailure;
                    result.NoteImportSuccess = result.NoteImportSuccess + tmp.NoteImportSuccess;
                    result.OtherExportFailure = result.OtherExportFailure + tmp.OtherExportFailure;
                    result.OtherExportSuccess = result.OtherExportSuccess + tmp.OtherExportSuccess;
                    result.OtherImportFailure = result.OtherImportFailure + tmp.OtherImportFailure;
                    result.OtherImportSuccess = result.OtherImportSuccess + tmp.OtherImportSuccess;
                    result.TaskExportFailure = result.TaskExportFailure + tmp.TaskExportFailure;
                    result.TaskExportSuccess = result.TaskExportSuccess + tmp.TaskExportSuccess;
                    result.TaskImportFailure = result.TaskImportFailure + tmp.TaskImportFailure;
                    result.TaskImportSuccess = result.TaskImportSuccess + tmp.TaskImportSuccess;
                    result.GroupMemberExportSuccess = result.GroupMemberExportSuccess + tmp.GroupMemberExportSuccess;
                    result.GroupMemberExportFailure = result.GroupMemberExportFailure + tmp.GroupMemberExportFailure;
                    result.GroupMemberImportSuccess = result.GroupMemberImportSuccess + tmp.GroupMemberImportSuccess;
                    result.GroupMemberImportFailure = result.GroupMemberImportFailure + tmp.GroupMemberImportFailure;
                    result.ChatMessageExportSuccess = result.ChatMessageExportSuccess + tmp.ChatMessageExportSuccess;
                    result.ChatMessageExportFailure = result.ChatMessageExportFailure + tmp.ChatMessageExportFailure;
                    result.ChatMessageImportSuccess = result.ChatMessageImportSuccess + tmp.ChatMessageImportSuccess;
                    result.ChatMessageImportFailure = result.ChatMessageImportFailure + tmp.ChatMessageImportFailure;
                    result.SiteMetadataExportSuccess = result.SiteMetadataExportSuccess + tmp.SiteMetadataExportSuccess;
                    result.SiteMetadataExportFailure = result.SiteMetadataExportFailure + tmp.SiteMetadataExportFailure;
                    result.SiteMetadataImportSuccess = result.SiteMetadataImportSuccess + tmp.SiteMetadataImportSuccess;
                    result.SiteMetadataImportFailure = result.SiteMetadataImportFailure + tmp.SiteMetadataImportFailure;
                    result.SizeExported = result.SizeExported + tmp.SizeExported;
                    result.SizeImported = result.SizeImported + tmp.SizeImported;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "TotalStatisticsManager.GetStatusFromRedis: {0}: {1}", value.Name, value.Value);
                    // One unreadable entry fails the whole merge after logging the offending field
                    // name and payload; no partial sum is returned.
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// GetOrAdd is given an already-built instance, so each call constructs a TotalStatistics,
        /// and possibly a database access object, even when a cached one is returned and the new
        /// one is discarded.
        /// </summary>
        private static TotalStatistics GetTotalStatisticsInternal(Configuration configuration, IDbAccess dbAccess = null)
        {
            lock (_lockObject)
            {
                return TotalStatisticsDictionary.GetOrAdd(configuration.ApplicationName,
                    new TotalStatistics(configuration, dbAccess));
            }
        }

        public static void SaveStatisticsToSqlServer(Configuration configuration, TotalStatistics totalStatistics)
        {
            // Builds its own access object rather than reusing the instance's, so the save goes
            // through the connection settings chosen by these factory flags.
            var dbAccess = DbAccessFactory.Create(configuration, typeof(TotalStatistics), null, true, true, false);
            dbAccess.Save(totalStatistics);
        }
    }
}
