/*
 * Records that an item was processed and answers whether an item was processed before. In
 * multi-server SQLite mode, item ids are replaced by their SHA1 form and saved to local records.
 * Each id also goes into an in-memory dictionary shared by all calls on one instance and guarded
 * by _redisHistoryLockObj. The first lookup in that mode pages the user's Redis history list into
 * the dictionary, and later lookups read only memory. Otherwise, saves and lookups go straight to
 * MigrationHistory records. Multi-server saves take the same per-user mutex as
 * MigrationHistoryServerManager.SendToRedis.
 */
using System.Diagnostics;
using MelveVia.Migrate.Common;
using StackExchange.Redis;

namespace MelveVia.Migrate.Migration.Core;


// ReSharper disable once InconsistentNaming
using System;
using System.Collections.Generic;
using NLog;

public class MigrationHistoryWorkerManager : IMigrationHistoryWorkerManager
{
    
    /// <summary>
    /// Set once after a complete Redis load and never reset here. Later lookups therefore see the
    /// entries loaded then plus those saved through this instance.
    /// </summary>
    private bool _redisCacheLoaded;
    /// <summary>
    /// Keyed by the SHA1 form of the item id; created lazily by whichever of save or lookup runs
    /// first.
    /// </summary>
    private Dictionary<string, MigrationHistoryCache> _histories;
    private readonly RetryExecuterBase _redisRetryHelper = new(new RetryExecuterManualConfiguration(100, 500, 10000));
    private readonly object _redisHistoryLockObj = new object();

    private static readonly Logger logger = LogManager.GetLogger("WorkerManager");


    /// <summary>
    /// In multi-server SQLite mode the save runs under the per-user mutex; in every other mode it
    /// runs unguarded.
    /// </summary>
    public void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "",
        MessageType resultType = MessageType.Mail, long size = 0, int resultCode = ItemResult.RESULT_SUCCESS)
    {
        if (configuration.MultiServerMigration &&
            configuration.MigrationHistoryLocation == DatabasePlatform.Sqlite)
        {
            MutexLocker.LockAndExecute(
                () => SaveHistoryResultToDal(configuration, userId, id, hash, resultType, size, resultCode),
                MigrationHistoryHelper.GetMutexId(configuration, userId));
            return;
        }
        
        SaveHistoryResultToDal(configuration, userId, id, hash, resultType, size, resultCode);
    }

    /// <summary>
    /// A null id is ignored. Both branches end by saving one history record and one persistent item
    /// stamped with the same UTC time.
    /// </summary>
    private void SaveHistoryResultToDal(Configuration configuration, string userId, string id, string hash,
        MessageType resultType, long size, int resultCode)
    {
        if (id == null)
        {
            return;
        }

        IMigrationHistory hr;

        var saveTime = DateTime.UtcNow;

        PersistentHistoryItem ph;

        if (configuration.MultiServerMigration &&
            configuration.MigrationHistoryLocation == DatabasePlatform.Sqlite)
        {
            // The id is replaced by its SHA1 form, so the history record, the memory entry and
            // later lookups all use the hashed id. The persistent item uses SpookyHash64 of that
            // hashed id instead.
            id = StringUtil.SHA1(id);
            
            hr = new MigrationHistoryCache(configuration, userId, id) { Hash = hash };
                
            var idHash = StringUtil.SpookyHash64(id);

            ph = new PersistentHistoryItem(configuration, userId, idHash.ToString())
            {
                ConfigurationId = configuration.ApplicationName,
                ItemType = (int)resultType,
                Size = size,
                Time = saveTime
            };

            // Adding the entry here lets HadHistoryResult on this instance see the item without
            // rereading Redis. The lock keeps this write from clashing with a concurrent load or
            // lookup.
            lock (_redisHistoryLockObj)
            {
                _histories ??= new Dictionary<string, MigrationHistoryCache>();
                _histories[id] = new MigrationHistoryCache()
                {
                    Hash = hash,
                    UserId = userId,
                    Id = id
                };
            }
        }
        else
        {
            hr = new MigrationHistory(configuration, userId, id) { Hash = hash };
                
            ph = new PersistentHistoryItem(configuration, userId, id)
            {
                ConfigurationId = configuration.ApplicationName,
                ItemType = (int)resultType,
                Size = size,
                Time = saveTime
            };
        }

       

        hr.Save(true);

        ph.Save(true);
    }



    public bool HadHistoryResult(Configuration configuration, string userId, string id)
    {
        return HadHistoryResult(configuration, userId, id, out _);
    }

    /// <summary>
    /// A null id returns false with an empty hash before any mode check, skipping the
    /// AutoRestartCrashedUsers handling too.
    /// </summary>
    public bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash)
    {
        if (id == null)
        {
            hash = string.Empty;
            return false;
        }

        bool ret;

        bool result= false;

        if (configuration.MultiServerMigration && configuration.MigrationHistoryLocation == DatabasePlatform.Sqlite)
        {
            id = StringUtil.SHA1(id);

            lock (_redisHistoryLockObj)
            {
                if (_histories == null)
                {
                    _histories = new Dictionary<string, MigrationHistoryCache>();
                }
            }

            // The flag is read outside the lock. Overlapping loads are serialised by the named
            // mutex, and a repeated load only overwrites entries under the same keys.
            if (!_redisCacheLoaded)
            {
                var sw = Stopwatch.StartNew();

                try
                {
                    logger.Debug("Calling HadHistoryResultFromHistoryDb HadHistoryResult redis wait");

                    MutexLocker.LockAndExecute(() =>
                        {
                            long offSet = 0;
                            RedisValue[] redisValues;

                            var key = MigrationHistoryHelper.GetKey(configuration, userId);

                            var connection = RedisConnectionHelper.GetCachedConnection(configuration, userId);

                            var database = connection.GetDatabase(RedisDatabase.MigrationHistory);

                            // Pages are read 10,000 entries at a time because the range end is
                            // inclusive. With 25,000 entries, the reads return 10,000, 10,000 and
                            // 5,000, and the short page ends the loop. With exactly 20,000, a
                            // third read returns an empty page and stops. A null page also stops
                            // the loop.
                            do
                            {
                                // The offset is copied into a local so the retried lambda reads
                                // the value for this page, not a later one.
                                var os = offSet;

                                redisValues = _redisRetryHelper.Execute(() =>
                                        database.ListRange(key, os, os + 10000 - 1),
                                    "HadHistoryResult: Error getting migrationHistory");

                                if (redisValues != null)
                                {
                                    lock (_redisHistoryLockObj)
                                    {
                                        foreach (var r in redisValues)
                                        {
                                            var memoryHr = MigrationHistoryHelper.ConvertToMigrationHistory(r, userId);

                                            _histories[memoryHr.Id] = memoryHr;
                                        }
                                    }

                                    offSet += redisValues.Length;
                                }

                            } while (redisValues is { Length: 10000 });

                            logger.Debug("HadHistoryResultFromHistoryDb HadHistoryResult loaded {0} mail from redis in {1}ms", _histories.Count, sw.ElapsedMilliseconds);

                        }, "redisLoadMemoryMutex");

                    sw.Stop();

                    logger.Debug("HadHistoryResultFromHistoryDb HadHistoryResult cached {0} mail in {1}ms", _histories.Count, sw.ElapsedMilliseconds);

                    // Only reached when the load completes; an exception leaves the flag false so
                    // the next lookup tries again, and the finally block still stops the
                    // stopwatch.
                    _redisCacheLoaded = true;
                }
                finally
                {
                    if (sw.IsRunning)
                    {
                        sw.Stop();
                    }
                }
            }

            MigrationHistoryCache mh;
            bool found;
            lock (_redisHistoryLockObj)
            {
                found = _histories.TryGetValue(id, out mh);
            }
            // The hash comes from the memory entry, which is either a loaded Redis record or one
            // added by a save on this instance.
            hash = found ? mh.Hash : string.Empty;
            result = found;
        }
        else
        {
            var mh = new MigrationHistory(configuration, userId, id);

            result = mh.Load(id);

            hash = result ? mh.Hash : string.Empty;
        }

        // On a hit, the processing marker is deleted and true is returned. On a miss, a marker is
        // saved for this id and the result is whether SkipsIds holds the id. In multi-server mode
        // that id is already the SHA1 form. Any exception falls back to the SkipsIds check, so a
        // hit whose marker delete throws returns false unless the id is in SkipsIds.
        if (configuration.AutoRestartCrashedUsers)
        {
            try
            {
                if (result)
                {
                    InternalProcessingItem.Delete(configuration, userId);

                    ret = true;
                }
                else
                {
                    InternalProcessingItem.Save(configuration, userId, id);

                    ret = UserExporterBase.SkipsIds.ContainsKey(id);
                }
            }
            catch (Exception)
            {
                ret = UserExporterBase.SkipsIds.ContainsKey(id);
            }

            return ret;
        }


        return result;
    }
}
