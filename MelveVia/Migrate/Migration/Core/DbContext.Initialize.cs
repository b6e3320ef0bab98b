using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class DbContext
    {
        /// <summary>
        /// A context for one persisted type of one user (the app id). The type is kept in the
        /// local SQLite files unless a database server is configured (a PostgreSQL or SQL Server
        /// provider with a connection string) or forceNonLocal asks for the server; the key that
        /// DbAccessFactory caches access objects under tells every such choice apart.
        /// </summary>
        public DbContext(DbContextInitializeParams initializeParams, Type type, string userId, bool inheritedMembers,
            bool forceNonLocal = false, bool ignoreCase = false)
        {
            _settings = new DbContextSettings(initializeParams ?? throw new ArgumentNullException(nameof(initializeParams)));
            _type = type ?? throw new ArgumentNullException(nameof(type));
            _appId = userId;
            _inheritedMembers = inheritedMembers;
            _ignoreCase = ignoreCase;
            _folderContext = initializeParams.FolderContext;
            // In the split layout (UseHybridDb with the SQLite3 provider) the central half is the
            // PostgreSQL server of the connection string, whose databases the schema savers create:
            // a context sent there reads and writes it through that server's provider.
            _databaseProvider = initializeParams.UseHybridDb && forceNonLocal && initializeParams.DatabaseProvider == DatabaseProvider.SQLite3
                ? DatabaseProvider.Postgre
                : initializeParams.DatabaseProvider;
            _databaseSchema = _settings.GetDatabaseName();
            _domainDatabaseSchema = _settings.GetDomainDatabase();

            var hasServer = !string.IsNullOrEmpty(_settings.GetSqlConnectionString());
            var serverProvider = _databaseProvider is DatabaseProvider.Postgre or DatabaseProvider.SQLServer;
            _useLocalDatabase = !hasServer || (!serverProvider && !forceNonLocal);

            SetDbKey(string.Join("|", _useLocalDatabase ? "local" : "server", GetLocation(type), _databaseSchema,
                IsMasterDatabaseType(type, false) ? string.Empty : _appId, type.FullName, inheritedMembers, ignoreCase));
        }
    }
}
