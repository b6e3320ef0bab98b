/*
 * Builds IDbAccess objects for a configuration and type, and keeps them in a process-wide cache
 * keyed by DbContext.DbKey so that repeated requests for the same store share one instance. Every
 * configuration-based Create wraps its arguments in a DbContext and passes it to
 * Create(DbContext), which reads and fills the cache under a single lock. BuildDbAccess picks the
 * SQLite or PostgreSQL class directly and bypasses the cache. Whole-database operations go through
 * a schema saver, and the Remove and Purge methods drop cache entries so that later requests build
 * fresh objects.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    public class DbAccessFactory
    {
        /// <summary>
        /// Shared by all threads; every read or change of its contents happens inside a lock on
        /// _cacheLock.
        /// </summary>
        static readonly Dictionary<string, IDbAccess> DbAccessMappedTypes = new();
        private static readonly object _cacheLock = new();

        public static IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceNonLocal = false, bool ignoreCase = false)
        {
            // This overload always uses the default user.
            var dbContext = new DbContext(configuration, type, Configuration.DEFAULT_USER, inheritedMembers, forceNonLocal, ignoreCase);
            return Create(dbContext);
        }

        public static IDbAccess BuildDbAccess(DatabaseProvider databaseProvider, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false)
        {
            // Only Local maps to SQLite; every other provider value maps to PostgreSQL.
            var cmtDbProvider = databaseProvider is DatabaseProvider.Local
                ? CmtDbType.Sqlite
                : CmtDbType.PostgreSQL;
            return BuildDbAccess(cmtDbProvider, connectionString, databaseName, type, inheritedMembers, ignoreCase);
        }
        public static IDbAccess BuildDbAccess(CmtDbType dbType, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false)
        {
            switch (dbType)
            {
                case CmtDbType.Sqlite:
                    return new DbAccessSqlite(connectionString, databaseName, type, inheritedMembers, ignoreCase);
                case CmtDbType.PostgreSQL:
                    return new DbAccessPostgre(connectionString, databaseName, type, inheritedMembers, ignoreCase);
                default:
                    // Any CmtDbType other than these two throws, so a new member needs a case of
                    // its own here.
                    throw new NotSupportedException($"Database type '{dbType}' is not supported.");
            }
        }

        /// <summary>
        /// The user defaults to the default user and inherited members are included. Other
        /// callers name more options: forceCentral asks for the server database as forceNonLocal
        /// does, sqlite for the local one; selectOnly, skipLoading and autoUpdateSchema leave the
        /// access object as it is, since its schema is checked when it is first used. The mail
        /// importers' humanReadableId, checkUseAuditDb and useAuditDb leave it as it is too: this
        /// factory keeps one store per type and user, with no audit database beside it.
        /// </summary>
        public static IDbAccess Create(Configuration configuration, Type type, string userId = null, bool inheritedMembers = true,
            bool forceNonLocal = false, bool ignoreCase = false, bool selectOnly = false, bool forceCentral = false,
            bool skipLoading = false, bool sqlite = false, bool autoUpdateSchema = false,
            bool humanReadableId = true, bool checkUseAuditDb = true, bool useAuditDb = false)
        {
            // For example, forceCentral true with sqlite false gives a non-local context, while
            // sqlite true makes it local whatever the other two flags say. A null userId falls
            // back to the default user.
            var dbContext = new DbContext(configuration, type, userId ?? Configuration.DEFAULT_USER, inheritedMembers,
                (forceNonLocal || forceCentral) && !sqlite, ignoreCase);
            return Create(dbContext);
        }

        /// <summary>
        /// With cache false a new object is not stored, but an object already cached under the same
        /// key is still returned, because Create(DbContext) checks the cache first.
        /// </summary>
        public static IDbAccess CreateNonCached(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceNonLocal = false, bool ignoreCase = false)
        {
            var dbContext = new DbContext(configuration, type, userId, inheritedMembers, forceNonLocal, ignoreCase);
            return Create(dbContext, false);
        }

        public static IDbAccess Create(DbContext dbContext, bool cache = true)
        {
            // Holding the lock across lookup, creation and insert means two threads asking for the
            // same key get one shared instance instead of each building its own.
            lock (_cacheLock)
            {
                if (DbAccessMappedTypes.ContainsKey(dbContext.DbKey))
                    return DbAccessMappedTypes[dbContext.DbKey];

                var dbAccess = dbContext.CreateDbAccess();
                if (cache)
                {
                    DbAccessMappedTypes[dbContext.DbKey] = dbAccess;
                }
                return dbAccess;
            }
        }

        public static IDbSchemaSaver CreateSchemaSaver(Configuration configuration)
        {
            // The context is built for the factory's own type and the default user; the operations
            // below use it for the database as a whole rather than for one type's store.
            var dbContext = new DbContext(configuration, typeof(DbAccessFactory), Configuration.DEFAULT_USER, true);
            return dbContext.CreateSchemaSaver();
        }

        public static bool RemoveCacheFiles(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            schemaSaver.RemoveCacheFiles();

            // Returns true whenever the call completes; failures surface as exceptions from the
            // schema saver.
            return true;
        }

        public static bool DatabaseExists(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            return schemaSaver.DatabaseExists();
        }

        public static bool TestConnection(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            return schemaSaver.TestConnection();
        }

        public static bool RemoveDatabase(Configuration configuration, bool removeNonLocalDb = false)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            // The flag is passed straight to the schema saver, and callers that omit it pass
            // false.
            schemaSaver.RemoveDatabase(removeNonLocalDb);

            return true;
        }

        public static bool CreateDatabase(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            schemaSaver.CreateDatabase();

            return true;
        }


        public static void RemoveFromCache(IDbAccess dbAccess)
        {
            // A null dbAccess leaves the cache untouched.
            if (DbAccessMappedTypes == null || dbAccess == null)
                return;

            lock (_cacheLock)
            {
                string keyToRemove = null;
                // Matching is by object identity, not by key. The scan stops at the first entry
                // holding this instance, and the instance itself is not disposed here.
                foreach (var kvp in DbAccessMappedTypes)
                {
                    if (ReferenceEquals(kvp.Value, dbAccess))
                    {
                        keyToRemove = kvp.Key;
                        break;
                    }
                }

                if (keyToRemove != null)
                {
                    DbAccessMappedTypes.Remove(keyToRemove);
                }
            }
        }

        /// <summary>
        /// Remove all cached entries.
        /// This forces recreation of IDbAccess instances.
        /// </summary>
        public static void PurgeMappedKeys()
        {
            if (DbAccessMappedTypes == null)
                return;

            lock (_cacheLock)
            {
                // Callers that already hold an instance keep using it; only later Create calls
                // build new ones.
                DbAccessMappedTypes.Clear();
            }
        }

        public static void RemoveMappedKeysByApplicationName(string applicationName)
        {
            if (DbAccessMappedTypes == null || string.IsNullOrEmpty(applicationName))
                return;

            lock (_cacheLock)
            {
                // Any key that contains the name as a substring is removed, so a name appearing
                // inside other keys removes those entries too.
                var keysToRemove = DbAccessMappedTypes.Keys
                    .Where(key => key.Contains(applicationName))
                    .ToList();

                foreach (var key in keysToRemove)
                {
                    DbAccessMappedTypes.Remove(key);
                }
            }
        }

        public static void RemoveMappedKeysBySqliteFilePath(string filePath)
        {
            if (DbAccessMappedTypes == null || string.IsNullOrEmpty(filePath))
                return;

            lock (_cacheLock)
            {
                // Only SQLite entries are checked, and paths are compared as whole strings
                // ignoring case, so C:\Data\app.db matches c:\data\APP.DB.
                var keysToRemove = DbAccessMappedTypes
                    .Where(kvp => (kvp.Value is DbAccessSqlite sqliteDbAccess)
                                  && string.Equals(sqliteDbAccess.GetFilePath(), filePath, System.StringComparison.OrdinalIgnoreCase))
                    .Select(kvp => kvp.Key)
                    .ToList();

                foreach (var key in keysToRemove)
                {
                    DbAccessMappedTypes.Remove(key);
                }
            }
        }
    }
}
