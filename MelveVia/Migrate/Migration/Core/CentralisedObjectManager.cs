using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// IMPORTANT: ITEMS THAT ARE UTILISED WITH CENTRAL STORAGE MUST BE LOCKABLE
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class CentralisedObjectManager<T> where T : InternalBase, new()
    {
        /// <summary>
        /// LOGGING
        /// </summary>
        private static readonly Logger LOG = LogManager.GetLogger(nameof(CentralisedObjectManager<T>));
        
        /// <summary>
        /// Object level locking
        /// </summary>
        private static readonly object centralLocalStorageLockObject = new object();
        
        /// <summary>
        /// Local write cache
        /// </summary>
        private static readonly List<T> writeCache = new List<T>();

        /// <summary>
        /// The item type must be lockable, since writes and deletes run under a named mutex across
        /// servers.
        /// </summary>
        private static int CMAX_LIST_SIZE;

        /// <summary>
        /// Saves the record, under a central lock when running a multi-server migration
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="record"></param>
        public static void WriteObject(Configuration configuration, T record)
        {
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            Common.ThrowIf.Argument.IsNull(record, nameof(record));

            if (configuration.MultiServerMigration)
            {
                // In a multi-server run, saves for the same application and user are serialised
                // through a named mutex.
                MutexLocker.LockAndExecute(() => record.Save(true), GenerateCentralisedMutexId(configuration, record.UserId));

                return;
            }
            else
            {
                record.Save(true);
            }
        }

        /// <summary>
        /// Not thread safe for updates, you need to lock and execute this instance
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="constraints"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetObjectsFromCentralStorage(Configuration configuration, List<DbConstraint> constraints, string userId)
        {
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            Common.ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));

            if (configuration.MultiServerMigration)
            {
                // Source from Admin User name copy, which is guaranteed to be here on the main servers
                userId = InternalBase.AdminId;
            }

            // Results are deferred, so the query runs only when enumerated and is not done under
            // any lock here.
            return DbAccessFactory.Create(configuration, typeof(T), userId, forceCentral: true, selectOnly: true, ignoreCase: false).GetObjectsDeferred<T>(constraints);
        }

        /// <summary>
        /// Delete Call for centralized storage in a multi-server environment. Also
        /// Deletes the local cached copy.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="constraints"></param>
        /// <param name="userId"></param>
        public static void DeleteObjectsFromCentralStorage(Configuration configuration, List<DbConstraint> constraints, string userId)
        {
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            Common.ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
            Common.ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            MutexLocker.LockAndExecute(() =>
            {
                // The user's local copy is deleted only if its file exists, so no empty database
                // is created.
                var map = configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName, userId);

                if (File.Exists(map))
                {
                    DbAccessFactory.Create(configuration, typeof(T), userId, forceCentral: true, selectOnly: false, ignoreCase: false).Delete(constraints);
                }

                // The admin copy is always deleted, even though it is opened with the read-only
                // flag.
                DbAccessFactory.Create(configuration, typeof(T), InternalBase.AdminId, forceCentral: true, selectOnly: true, ignoreCase: false).Delete(constraints);
            }, GenerateCentralisedMutexId(configuration, userId));
        }

        /// <summary>
        /// Use same locking strategy as the GeCentralisedStore
        /// </summary>
        /// <param name="c"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        private static string GenerateCentralisedMutexId(Configuration c, string username)
        {
            // The application name and user are appended with no separator, so one user's writes
            // and deletes share a lock.
            return GlobalConstants.CENTRAL_STORE_MIGRATION_MAP_MUTEX + c.ApplicationName + username;
        }
    }
}
