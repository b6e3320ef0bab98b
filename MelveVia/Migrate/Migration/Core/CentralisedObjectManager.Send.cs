using MelveVia.Migrate.Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    // The upload that CentralisedObjectSynchroniser calls.
    public partial class CentralisedObjectManager<T>
    {
        /// <summary>
        /// Copies each user's locally kept objects (the user's centralised-object cache, and any
        /// still waiting in the write cache) into the central store under the admin copy, which
        /// GetObjectsFromCentralStorage reads on the main servers. Runs for multi-server
        /// migrations, or for any migration when final is set (the single closing call). Each
        /// user's copy is written under the same mutex as that user's writes and deletes.
        /// </summary>
        public static void SendObjectsToCentralStorage(Configuration configuration, IEnumerable<string> userIds, bool final = false)
        {
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            if (userIds == null || (!final && !configuration.MultiServerMigration))
            {
                return;
            }

            var users = userIds.Where(u => !string.IsNullOrEmpty(u)).Distinct().ToList();
            List<T> pending;
            lock (centralLocalStorageLockObject)
            {
                pending = writeCache.Where(w => users.Contains(w.UserId)).ToList();
                writeCache.RemoveAll(w => users.Contains(w.UserId));
            }

            foreach (string userId in users)
            {
                MutexLocker.LockAndExecute(() =>
                {
                    var objects = pending.Where(p => p.UserId == userId).ToList();
                    var map = configuration.StorageContext.Database.GetCentralisedObjectCacheLocation(configuration.ApplicationName, userId);
                    if (File.Exists(map))
                    {
                        objects.AddRange(DbAccessFactory.Create(configuration, typeof(T), userId).GetObjects<T>());
                    }

                    if (objects.Count == 0)
                    {
                        return;
                    }

                    IDbAccess central = DbAccessFactory.Create(configuration, typeof(T), InternalBase.AdminId, forceCentral: true);
                    foreach (T item in objects)
                    {
                        central.Save(item, true);
                    }
                    LOG.Debug("Sent {0} {1} of {2} to central storage", objects.Count, typeof(T).Name, userId);
                }, GenerateCentralisedMutexId(configuration, userId));
            }
        }
    }
}
