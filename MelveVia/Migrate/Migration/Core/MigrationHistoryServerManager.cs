/*
 * Clears per-user migration history in multi-server mode and pushes a user's SQLite-held history
 * into Redis lists. SendToRedis works under a per-user mutex and calls SaveToRedis twice. The
 * first call appends MigrationHistoryCache records to the user's history key, and the second
 * appends PersistentHistoryItem records to a key made from the import domain's ASCII bytes.
 * ClearMultiServer first deletes the listed users' Redis keys in one retried call. It then removes
 * SQLite files from the domain history folder in parallel, with one result item per file or user.
 * Every Redis access goes through RedisConnectionHelper.GetCachedConnection.
 */
using System.Collections.Concurrent;
using StackExchange.Redis;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;

public class MigrationHistoryServerManager
{
    
    
    private static readonly Logger logger = LogManager.GetLogger("ServerManager");


    /// <summary>
    /// The connection is fetched and thrown away, so this call's only effect is whatever obtaining
    /// the cached connection does, before the real work asks for it again.
    /// </summary>
    private static void RedisInit(Configuration configuration, string userId)
    {
        GetRedisConnection(configuration, userId);
    }

    private static ConnectionMultiplexer GetRedisConnection(Configuration configuration, string userId)
    {
        return RedisConnectionHelper.GetCachedConnection(configuration, userId);
    }

    /// <summary>
    /// Returns an empty DeletedHistoryItems list when userIds is null or empty, because all Redis
    /// and file work sits inside that check. This holds even when clearAll is true, since clearAll
    /// only changes which files are removed.
    /// </summary>
    public static DeleteMigrationHistoryResult ClearMultiServer(Configuration configuration, List<string> userIds, bool clearAll = false)
    {
        var result = new DeleteMigrationHistoryResult();

        // Parallel.ForEach bodies add results concurrently, so a thread-safe bag is used and the
        // result order does not follow the input order.
        var resultItems = new ConcurrentBag<DeleteMigrationHistoryItemResult>();

        // Throws when either multi-server migration is off or history is not kept in SQLite.
        if (!configuration.MultiServerMigration ||
            configuration.MigrationHistoryLocation !=
            DatabasePlatform.Sqlite)
        {
            throw new Exception("MultiServerMigration is not enabled");
        }

        RedisInit(configuration, null);

        if (userIds != null && userIds.Count > 0)
        {
            // The keys array is filled in list order; List.ForEach runs sequentially, so
            // incrementing index inside the lambda is consistent.
            var keys = new RedisKey[userIds.Count];
            int index = 0;

            userIds.ForEach(c => keys[index++] = MigrationHistoryHelper.GetKey(configuration, c));

            var retryHelper = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 750, 10000));

            // A fixed string is passed as the userId argument here, rather than any of the users
            // being cleared.
            var database = GetRedisConnection(configuration, "SendToRedis").GetDatabase(RedisDatabase.MigrationHistory);

            // One multi-key delete removes every listed user's history list; keys that do not
            // exist in Redis are simply not counted.
            retryHelper.Execute(
                () => database.KeyDelete(keys),
                "Error deleting User Migration History data in Redis.");

            try
            {
                // Pools are cleared before any file is removed so that pooled SQLite connections
                // are not holding the history files open.
                DatabaseCreator.SQLiteClearAllPools();

                var di = new DirectoryInfo(configuration.StorageContext.GetDomainHistoryFolder(configuration.ImportDomain));

                if (di.Exists)
                {
                    // Caps concurrent file deletions at 50 in both branches.
                    var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = 50 };

                    if (clearAll)
                    {
                        // With clearAll, every top-level file in the folder is removed, including
                        // temp files. Each is reported under its file name rather than a user id.
                        Parallel.ForEach(di.GetFiles(), parallelOptions,da =>
                        {
                            var delResult = new DeleteMigrationHistoryItemResult()
                            {
                                    Success = true,
                                    ItemId = da.Name

                            };

                            try
                            {
                                RemoveSqlitePath(da.FullName);
                            }
                            catch (Exception exc)
                            {
                                logger.Error(exc, "Error deleting user migration history", da);
                                delResult.ExceptionMessage = exc.Message;
                                delResult.Success = false;
                            }

                            resultItems.Add(delResult);
                        });
                    }
                    else
                    {
                        Parallel.ForEach(userIds, parallelOptions, c =>
                        {
                            // The sanitised id only builds the file names. For user "abc" the
                            // paths are "<folder>/abc.db" and that path plus the temp extension,
                            // while ItemId keeps the raw id.
                            var uId = StringUtil.SanitiseUserId(c);

                            var resultItem = new DeleteMigrationHistoryItemResult()
                            {
                                Success = true,
                                ItemId = c
                            };

                            try
                            {
                                var path = Path.Combine(di.FullName, $"{uId}.db");

                                var tempPath = path + DatabaseCreator.SQLiteDbTempExtension;

                                RemoveSqlitePath(path, tempPath);
                            }
                            catch (Exception exc)
                            {
                                logger.Error(exc, "Error deleting user migration history for {UserId}", c);
                                resultItem.ExceptionMessage = exc.Message;
                                resultItem.Success = false;
                            }

                            resultItems.Add(resultItem);
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures outside the per-item catches, such as pool clearing or folder lookup,
                // are only logged. The returned list then holds whatever items were added before
                // the failure, possibly none.
                logger.Error(exc, "Error deleting user migration history from database");
            }
        }

        result.DeletedHistoryItems = resultItems.ToList();

        return result;
    }

    /// <summary>
    /// Does nothing unless history lives in SQLite; unlike ClearMultiServer it does not check
    /// MultiServerMigration. It uses the same per-user mutex id as SaveHistoryResult, so pushing
    /// and saving for one user never overlap.
    /// </summary>
    public static void SendToRedis(Configuration configuration, string userId)
    {
        if (configuration.MigrationHistoryLocation != DatabasePlatform.Sqlite)
        {
            return;
        }

        MutexLocker.LockAndExecute(() =>
        {
            var path = configuration.StorageContext.Database.GetHistoryCacheLocation(configuration.ApplicationName, userId);

            // No history cache file means nothing to push, so neither Redis nor the local store is
            // touched.
            if (!File.Exists(path))
            {
                return;
            }

            RedisInit(configuration, userId);

            // History
            SaveToRedis<MigrationHistoryCache>(configuration, RedisDatabase.MigrationHistory, userId, MigrationHistoryHelper.GetKey(configuration, userId));

            // Exceptions and FolderPaths
            SaveToRedis<PersistentHistoryItem>(configuration, RedisDatabase.TempDataStatistics, userId, System.Text.Encoding.ASCII.GetBytes(configuration.ImportDomain));
        }, MigrationHistoryHelper.GetMutexId(configuration, userId));
    }

    /// <summary>
    /// Each path has its file removed and any DbAccessFactory mapping keyed by that SQLite path
    /// dropped; a temp path is handled the same way as the main one.
    /// </summary>
    private static void RemoveSqlitePath(params string[] sqlitePaths)
    {

        foreach (var p in sqlitePaths)
        {
            SafeFileUtils.RemoveFileSafe(p);
            
            DbAccessFactory.RemoveMappedKeysBySqliteFilePath(p);
        }
    }


    /// <summary>
    /// Loads every T row whose UserId matches and serialises each with GetBytes in load order. It
    /// appends all of them in one list push, then clears the local store. When no rows match,
    /// nothing is pushed and the store is left as is.
    /// </summary>
    private static void SaveToRedis<T>(Configuration configuration, RedisDatabase redisDatabase, string userId, byte[] key) where T : IByteConvertible, new()
    {
        IDbAccess mdb = DbAccessFactory.Create(configuration, typeof(T), userId, skipLoading: true);

        var entries = mdb.GetObjects<T>(new Dictionary<string, object>() { { "UserId", userId } });

        if (entries.Count > 0)
        {
            var da = GetRedisConnection(configuration, userId);
            var database = da.GetDatabase(redisDatabase);

            var values = new RedisValue[entries.Count];

            int i = 0;
            
            foreach (var mh in entries)
            {
                values[i++] = mh.GetBytes();
            }

            logger.Trace("Sending {0} {1} to Redis", values.Length, typeof(T).Name);

            // Pushing to the right end keeps arrival order, which HadHistoryResult relies on when
            // it pages through the list by index.
            Func<long> pushLs = () => database.ListRightPush(key, values);
            
            RetryHelper.GetDefault().Execute(pushLs,
                    $"Error on history push, caching history in memory.");

            mdb.Clear();
        }
    }
}
