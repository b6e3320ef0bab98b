/*
 * Creates, checks, clears and removes the migration database, handing the work to DbAccessFactory.
 * Two static tables drive it: MigrationDataTypes lists every stored type with the inheritedMembers
 * flag given to its data access object, and StatisticsTypes marks the types whose access is forced
 * to the non-local database. When the configuration uses a non-local database, the create,
 * schema-check and clear paths walk every listed type; otherwise only the database itself is
 * handled. Data access objects come through DbAccessFactory's cache, so creating them here also
 * fills that cache.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using MelveVia.Migrate.Migration.Core.Metrics;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.TotalStats;
using System.Data.SQLite;

namespace MelveVia.Migrate.Migration.Core
{
    public class DatabaseCreator
    {
        /// <summary>
        /// The companion file SQLite keeps beside a database (its rollback journal).
        /// </summary>
        public const string SQLiteDbTempExtension = "-journal";

        /// <summary>
        /// Maps each stored type to its inheritedMembers argument; only InternalMailMessage,
        /// CloudStorageMailMetadata and MetricsEntity get false. Adding a type here makes every
        /// non-local create, check and clear include it.
        /// </summary>
        private static readonly Dictionary<Type, bool> MigrationDataTypes;
        /// <summary>
        /// Membership is passed as forceNonLocal, so these types' access objects use the server
        /// database. MultipleSourceAccountUserStatistics is in this set but not in
        /// MigrationDataTypes, so only CreateMultipleSourceAccountStatisticsTable creates it.
        /// </summary>
        private static readonly HashSet<Type> StatisticsTypes;

        static DatabaseCreator()
        {
            StatisticsTypes = new HashSet<Type>
            {
                {typeof(TotalStatistics)},
                {typeof(UserStatistics)},
                {typeof(ParallelStatistics)},
                {typeof(MultipleSourceAccountUserStatistics)}
            };

            MigrationDataTypes = new Dictionary<Type, bool>
            {
                { typeof(UserStatistics), true },
                { typeof(TotalStatistics), true },
                { typeof(ParallelStatistics), true },

                { typeof(ItemResultExport), true },
                { typeof(ItemResultImport), true },
                { typeof(InternalAppointment), true },
                { typeof(InternalMailMessage), false },
                { typeof(CloudStorageMailMetadata), false },
                { typeof(InternalJournalRecord), true },
                { typeof(InternalGroup), true },
                { typeof(InternalGroupMember), true },
                { typeof(InternalContact), true },
                { typeof(InternalCalendar), true },
                { typeof(InternalLabel), true },
                { typeof(InternalAddressBook), true },
                { typeof(InternalDocument), true },
                { typeof(InternalObjects.InternalChatMessage), true },
                { typeof(InternalObjects.InternalPrivateChatRehydrationMessage), true },
                { typeof(InternalObjects.InternalPrivateChatRehydrationMessageEntry), true },
                { typeof(InternalDocumentRecord), true },
                { typeof(InternalSite), true },
                { typeof(InternalTask), true },
                { typeof(InternalNote), true },
                { typeof(InternalMailRule), true },
                { typeof(InternalUserCache), true },
                { typeof(InternalGroupCache), true },
                { typeof(InternalObjectCache), true },
                { typeof(InternalDictionaryCache), true },
                { typeof(InternalAdUserCache), true },
                { typeof(InternalSignature), true },
                { typeof(InternalOutOfOffice), true },
                { typeof(InternalDelegateUser), true },
                { typeof(InternalFilter), true },
                { typeof(InternalForwardingSettings), true },
                { typeof(InternalPopSettings), true },
                { typeof(InternalImapSettings), true },
                { typeof(InternalNickname), true },
                { typeof(InternalProcessingItem), true },
                { typeof(InternalSkipItem), true },
                { typeof(InternalSharePointCache), true },
                { typeof(InternalMatter), true },
                { typeof(InternalDriveUserStatus), true },
                { typeof(InternalTeamDriveMembers), true },
                { typeof(InternalSharePointItem), true },
                { typeof(InternalCloudStorageObject), true },
                { typeof(InternalDropboxUserGroupCache), true },
                { typeof(InternalDropboxItem), true },
                { typeof(InternalSharingLinkNotification), true },
                { typeof(InternalChannelFileSystemInfo), true },
                { typeof(InternalSharePointMigrationApiImportJob), true },
                { typeof(InternalTeamPlan), true },
                { typeof(InternalTeamPlanBucket), true },
                { typeof(InternalTeamPlanTask), true },
                { typeof(FailedItemRetry), true },
                { typeof(InternalMailDelegateSettings), true },
                { typeof(InternalTeamChannelToSpaceMapping), true },
                { typeof(InternalSpaceToSpaceMapping), true },
                { typeof(MetricsEntity), false }
            };
        }

        /// <summary>
        /// The checks run in order: first the application name, then a connection string whenever a
        /// non-local database or a multi-server migration is configured. Either failure throws
        /// ConfigurationException before the existence check runs.
        /// </summary>
        public static bool DatabaseExists(Configuration configuration)
        {
            if (string.IsNullOrEmpty(configuration.ApplicationName))
            {
                throw new ConfigurationException("Application name is not set");
            }

            if (configuration.UsesNonLocalDb && string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                throw new ConfigurationException("Sql connection string is not set");
            }

            if (configuration.MultiServerMigration && string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                throw new ConfigurationException("Sql connection string is not set");
            }

            return DbAccessFactory.DatabaseExists(configuration);
        }

        /// <summary>
        /// The two strings are only checked for emptiness; the connection test itself runs against
        /// the settings held in configuration.
        /// </summary>
        public static bool TestConnection(Configuration configuration, string connectionString, string appName)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(appName, nameof(appName));

            return DbAccessFactory.TestConnection(configuration);
        }

        public static bool RemoveDatabase(Configuration configuration)
        {
            // Passing true asks the schema saver to remove the non-local database as well, unlike
            // ClearDatabase, which takes the default false.
            return DbAccessFactory.RemoveDatabase(configuration, true);
        }

        public static bool CreateDatabase(Configuration configuration)
        {
            // DbAccessFactory.CreateDatabase returns true whenever it completes, so result is true
            // unless an exception is thrown.
            var result = DbAccessFactory.CreateDatabase(configuration);

            if(configuration.UsesNonLocalDb)
            {
                // Each type gets the default user, its inheritedMembers flag, and forceNonLocal
                // set when it is a statistics type.
                foreach (var type in MigrationDataTypes.Keys)
                    DbAccessFactory.Create(configuration, type, Configuration.DEFAULT_USER, MigrationDataTypes[type], StatisticsTypes.Contains(type));
            }

            // The import domain's global migration database, where the Postgre repositories keep
            // the failed items to retry and the document mappings (for a split layout too, whose
            // central half is on the PostgreSQL server).
            if ((configuration.DatabaseProvider == DatabaseProvider.Postgre || configuration.UsesNonLocalDb) && !string.IsNullOrEmpty(configuration.SqlConnectionString) &&
                !string.IsNullOrEmpty(configuration.ImportDomain))
            {
                SqlDatabase.Repositories.Postgre.GlobalMigrationPostgreDatabaseCreator.Create(configuration.SqlConnectionString, configuration.ImportDomain);
            }
            return result;
        }

        public static void CreateMultipleSourceAccountStatisticsTable(Configuration configuration)
        {
            // Gives the same arguments the type-list loops would: inheritedMembers true, and
            // forceNonLocal true because this is a statistics type.
            var type = typeof(MultipleSourceAccountUserStatistics);
            DbAccessFactory.Create(configuration, type, Configuration.DEFAULT_USER,
                true, StatisticsTypes.Contains(type));
        }

        public static void EnsureSchema(Configuration configuration, string connectionString, string appName)
        {
            if (configuration.UsesNonLocalDb)
            {
                foreach (var type in MigrationDataTypes.Keys)
                {
                    var dbAccess = DbAccessFactory.Create(configuration, type, Configuration.DEFAULT_USER,
                        MigrationDataTypes[type], StatisticsTypes.Contains(type));
                    // An exception from one type's schema check stops the checks for the types not
                    // yet reached.
                    dbAccess.CheckSchema();
                }

                var dbAccessSystemAddressBook = DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact), Configuration.DEFAULT_USER, true);

                var dbAccessDriveFileMapping = DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping), Configuration.DEFAULT_USER, true);
                // The drive file mapping store is not in MigrationDataTypes, so its schema is
                // checked separately here.
                dbAccessDriveFileMapping.CheckSchema();
            }
        }

        public static bool ClearDatabase(Configuration configuration)
        {
            // Clearing SQLite's connection pools first lets pooled connections release the local
            // database file before it is removed.
            SQLiteClearAllPools();

            // Without removeNonLocalDb the server database stays in place; in a non-local setup
            // its stores are emptied type by type below instead.
            DbAccessFactory.RemoveDatabase(configuration);
            DbAccessFactory.CreateDatabase(configuration);

            if (configuration.UsesNonLocalDb)
            {
                foreach (var type in MigrationDataTypes.Keys)
                {
                    var dbAccess = DbAccessFactory.Create(configuration, type, Configuration.DEFAULT_USER,
                        MigrationDataTypes[type], StatisticsTypes.Contains(type));
                    // Empties the store for this type; any exception propagates and leaves the
                    // remaining types uncleared.
                    dbAccess.Clear();
                }

                var dbAccessSystemAddressBook = DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact), Configuration.DEFAULT_USER, true);
                var dbAccessDriveFileMapping = DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping), Configuration.DEFAULT_USER, true);
            }
            // Returns true whenever every step completes; any failure surfaces as an exception
            // instead.
            return true;
        }

        public static void SQLiteClearAllPools()
        {
            // Wraps System.Data.SQLite's pool reset so callers outside this class can release
            // pooled connections too.
            SQLiteConnection.ClearAllPools();
        }

    }
}
