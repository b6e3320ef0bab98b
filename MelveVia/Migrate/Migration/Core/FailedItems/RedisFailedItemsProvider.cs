/*
 * Copies failed migration items between Redis hashes and a SQL database. ToSqlite reads one user's
 * push-direction hash, bulk inserts its entries into the database, then clears that hash.
 * FromSqlite writes a list of items back into pull-direction hashes, one per user id, in batches.
 * Both methods return early when the failure-retry feature is off or no SQL connection string is
 * set. They share one static Redis connection that the first call creates and later calls reuse.
 */
namespace MelveVia.Migrate.Migration.Core.FailedItems
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Common.Configs;
    using MelveVia.Migrate.Common.Exceptions;
    using MelveVia.Migrate.Migration.Core.Enums;
    using Newtonsoft.Json;
    using NLog;
    using StackExchange.Redis;

    public class RedisFailedItemsProvider : IFailedItemsProvider
    {
        /// <summary>
        /// Static, so every instance shares it; InitRedisConnection assigns it only while it is
        /// null, so after the first call it is not replaced.
        /// </summary>
        private static ConnectionMultiplexer _redis;
        private readonly IRetryExecuter _retryExecuter;
        private readonly IFeaturesConfiguration _featuresConfiguration;

        public RedisFailedItemsProvider(IRetryExecuter retryExecuter, IFeaturesConfiguration featuresConfiguration)
        {
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
            _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <inheritdoc/>
        public void ToSqlite(Configuration configuration, string userId, IUserStatistics statistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));

            if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
            {
                Log.Trace("FeatureFailureItemsRetryEnabled: false");
                return;
            }

            // Only a run of the RunFailedItemsOnly type copies the hash into the database; for any
            // other migration type the Redis hash is left untouched.
            if (configuration.MigrationType != MigrationType.RunFailedItemsOnly)
            {
                return;
            }

            if (string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                Log.Warn("Sql connection string is not specified, saving failed items to database skipped.");
                return;
            }

            var sw = Stopwatch.StartNew();
            var itemsCount = (long)0;
            // Saved so the finally block can put the caller's status back after the temporary
            // copying message, whether the copy succeeds, fails or throws.
            var previousStatus = statistics.Status;

            try
            {
                statistics.UpdateStatus("Copying failed items from redis to db...", MigrationState.InProgress);
                InitRedisConnection(configuration, userId);

                var redisDb = _redis.GetDatabase(3);
                IDbAccess dbAccess = null;

                var key = FailedItemHelper.GetKey(configuration.ImportDomain, userId, SyncDirection.Push);

                HashEntry[] entries;

                do
                {
                    // HashGetAll returns the whole hash, so a single pass reads every entry and
                    // the loop does not repeat.
                    entries = _retryExecuter.Execute(() => redisDb.HashGetAll(key), "Getting failed items from redis cache", null, false);

                    if (entries.Length == 0)
                    {
                        continue;
                    }

                    // Database access and the schema check are set up only once a non-empty hash
                    // has been read, so an empty hash never opens the database.
                    if (dbAccess == null)
                    {
                        dbAccess = DbAccessFactory.Create(
                            configuration,
                            typeof(FailedItemRetry),
                            userId,
                            true,
                            false,
                            false);

                        dbAccess.CheckSchema();
                    }

                    var packetData = new List<Dictionary<string, object>>(entries.Length);
                    // Each hash value is JSON of a FailedItemRetry; it is turned into a dictionary
                    // for the bulk insert, giving one row per hash field.
                    packetData.AddRange(entries.Select(e => JsonConvert.DeserializeObject<FailedItemRetry>(e.Value).AsDictionary()));
                    dbAccess.BulkInsert(packetData);

                    itemsCount += entries.Length;
                }
                while (false);

                // Reached only after reading and inserting succeed; if either throws, control goes
                // to the catch and the hash keeps its items. Clearing comes before the empty
                // check, so an empty hash is cleared before the exception is raised.
                FailedItemHelper.ClearFailedItemsInRedis(configuration.ImportDomain, userId, redisDb, _retryExecuter, SyncDirection.Push);

                if (itemsCount == 0)
                {
                    throw new FailMigrationException("Failed items retry list is empty. Make sure that you had failed items in previous migration.");
                }
            }
            catch (FailMigrationException)
            {
                // Rethrown so the empty-list failure reaches the caller; any other exception is
                // only logged, the method returns normally, and the finally block still restores
                // the status.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed items not transferred, userId: {0}", userId);
            }
            finally
            {
                if (sw.IsRunning)
                {
                    sw.Stop();
                }

                statistics.UpdateStatus(previousStatus, MigrationState.InProgress);
            }

            Log.Debug("Pushed: {0}, duration: {1} ms, userId: {2}", itemsCount, sw.ElapsedMilliseconds, userId);
        }

        /// <inheritdoc/>
        public void FromSqlite(Configuration configuration, List<FailedItemRetry> failedItems)
        {
            if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
            {
                Log.Trace("FeatureFailureItemsRetryEnabled: false");
                return;
            }

            if (failedItems == null || failedItems.Count == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                Log.Warn("Sql connection string is not specified, restoring failed items to redis skipped.");
                return;
            }

            try
            {
                InitRedisConnection(configuration, "FailedItemsProviderFromSqlite");

                var redisDb = _redis.GetDatabase(3);
                // Grouping by UserId gives each user a separate pull-direction hash key, built
                // from the import domain and that user's id.
                foreach (var group in failedItems.GroupBy(x => x.UserId))
                {
                    var counter = 0;
                    var key = FailedItemHelper.GetKey(configuration.ImportDomain, group.Key, SyncDirection.Pull);
                    var data = new List<HashEntry>(1000);
                    foreach (var faileditem in group)
                    {
                        data.Add(new HashEntry(faileditem.Id, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(faileditem))));

                        counter++;
                        // Writes every 1000 items, then empties the buffer. For example, 2500
                        // items for one user are written at 1000 and at 2000, and the last 500
                        // after the loop. The counter keeps running, so each message reports the
                        // total so far.
                        if (counter % 1000 == 0)
                        {
                            RetryHelper.GetDefault().Execute(
                                () => redisDb.HashSet(key, data.ToArray()),
                                $"Transferring {counter} pull failed item(s) from db to redis for user id {group.Key}");

                            data.Clear();
                        }
                    }

                    if (data.Count > 0)
                    {
                        RetryHelper.GetDefault().Execute(
                                () => redisDb.HashSet(key, data.ToArray()),
                                $"Transferring {counter} pull failed item(s) from db to redis for user id {group.Key}");

                        data.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed items not transferred from, configuration: {Configuration}, e: {Exception}", "FromSqlite", ex.Message);
            }
        }

        private static void InitRedisConnection(Configuration configuration, string userId)
        {
            // The configuration and id of the first call decide the connection; later calls with
            // other values get the same connection.
            if (_redis == null)
            {
                _redis = RedisConnectionHelper.GetCachedConnection(configuration, userId);
            }
        }
    }
}
