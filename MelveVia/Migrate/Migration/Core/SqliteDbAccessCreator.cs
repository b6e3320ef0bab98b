using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Makes SQLite access objects in one database file of its own, whose connection string the
    /// given function builds from the configuration (SqliteBulkBackedDictionary passes its link
    /// mapping cache). Every store it makes is local, whatever forceNonLocal asks.
    /// </summary>
    public class SqliteDbAccessCreator : IDbAccessCreator
    {
        private readonly Func<Configuration, string> _connectionString;

        public SqliteDbAccessCreator(IReadOnlyList<string> keyColumns, Func<Configuration, string> connectionString, string name)
        {
            ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(name, nameof(name));
            KeyColumns = keyColumns ?? new List<string>();
            _connectionString = connectionString;
            Name = name;
        }

        /// <summary>
        /// The columns a stored row is keyed on (the rows' type carries them as its key).
        /// </summary>
        public IReadOnlyList<string> KeyColumns { get; }

        /// <summary>
        /// The name of the store, used when no user names the table set.
        /// </summary>
        public string Name { get; }

        public IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceNonLocal = false)
        {
            return Create(configuration, type, null, inheritedMembers, forceNonLocal, false);
        }

        public IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers = true, bool forceNonLocal = false)
        {
            return Create(configuration, type, userId, inheritedMembers, forceNonLocal, false);
        }

        public IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceNonLocal, bool ignoreCase)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            return new DbAccessSqlite(_connectionString(configuration), string.IsNullOrEmpty(userId) ? Name : userId, type, inheritedMembers, ignoreCase);
        }

        public IDbAccess Create(DbContext dbContext, bool cache = true)
        {
            return DbAccessFactory.Create(dbContext, cache);
        }

        public IDbAccess Create(DatabaseProvider databaseProvider, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false)
        {
            return DbAccessFactory.BuildDbAccess(databaseProvider, connectionString, databaseName, type, inheritedMembers, ignoreCase);
        }

        /// <summary>
        /// Reads through the migration item repository that the program registers.
        /// </summary>
        public ObbeNo.Common.IExportUserDbClient CreateUserService()
        {
            return new ObbeNo.Common.ExportUserDbClient(MelveVia.Migrate.Common.DI.DIProvider.Resolve<ObbeNo.DataAccess.Repositories.Interfaces.IMigrationItemRepository>());
        }
    }
}
