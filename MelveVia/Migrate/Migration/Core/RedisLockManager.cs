/*
 * Takes distributed locks through Redis with RedLock. The constructor builds a lock factory over
 * the shared cached Redis connection, and GetPlatformLock asks for a lock named by the title and
 * wraps it, together with the given mutex, in a RedLockGlobalLock. Any failure is logged and
 * rethrown as DistributedLockException. Disposing the manager disposes the factory.
 */
using System;
using RedLockNet;
using RedLockNet.SERedis;
using NLog;
using System.Collections.Generic;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Redis based global locking.
    /// </summary>
    public class RedisLockManager : GlobalLockManager, IDisposable
    {
        private readonly RedLockFactory lockFactory;

        public RedisLockManager(Configuration configuration)
        {
            List<RedLockMultiplexer> redLockMultiplexers =
                new List<RedLockMultiplexer> { (RedLockMultiplexer)RedisConnectionHelper.GetCachedConnection(configuration, nameof(RedisLockManager)) };

            lockFactory = RedLockFactory.Create(redLockMultiplexers);
        }

        private static readonly Logger log = LogManager.GetLogger(nameof(RedisLockManager));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lockFactory?.Dispose();
        }

        public override GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, System.Threading.Mutex mutex, DateTime start, bool forceDistributedLock)
        {
            IRedLock redLock = null;
            try
            {
                // The lock expires after 10 seconds unless extended; acquisition keeps retrying
                // every 2 seconds for up to a day before giving up.
                redLock = lockFactory.CreateLock(lockTitle, TimeSpan.FromSeconds(10), TimeSpan.FromDays(1), TimeSpan.FromSeconds(2));
                if (!redLock.IsAcquired)
                {
                    throw new DistributedLockException($"Failed to acquire a distributed lock: {redLock.Status} ({redLock.InstanceSummary.ToString()})");
                }

                return new RedLockGlobalLock(redLock, lockTitle, mutex);
            }
            catch (Exception ex)
            {
                // Releases a lock object that was created but not handed out; on success, the
                // RedLockGlobalLock takes ownership instead.
                if (redLock != null)
                {
                    redLock.Dispose();
                }
                log.Error(ex, "Failed to establish a distributed lock: {0}", lockTitle);
                throw new DistributedLockException("Failed to establish a distributed lock: " + lockTitle, ex);
            }
        }
    }
}
