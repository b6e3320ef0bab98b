/*
 * Builds PostgreSQL repository instances and gives each one a new RetryExecuterBase. The
 * failed-item retry and internal document mapping repositories get a connection string rewritten
 * to point at the named database. The other repositories use the connection string as given.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using Npgsql;
using System;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

public class RepositoryFactoryPostgre : IRepositoryFactory
{
    public RepositoryFactoryPostgre()
    {}

    public IAuthDataRepository BuildAuthDataRepository(string sqlConnectionString, string key)
    {
        ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
        ThrowIf.Argument.IsEmpty(key, nameof(key));

        // The key is passed through to AuthDataRepositoryPostgre; this is the only builder that
        // takes one.
        return new AuthDataRepositoryPostgre(sqlConnectionString, key, new RetryExecuterBase());
    }

    public IDomainFailedItemRetryRepository BuildDomainFailedItemRetryRepository(string sqlConnectionString, string databaseName)
    {
        ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
        ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

        // Parsing the string means only the database name changes and every other setting is kept.
        var connectionStringBuilder = new NpgsqlConnectionStringBuilder(sqlConnectionString);

        // The name is lowercased, so "MyDb" becomes "mydb".
        connectionStringBuilder.Database = databaseName.ToLower();

        var connectionString = connectionStringBuilder.ConnectionString;

        return new DomainFailedItemRetryRepositoryPostgre(connectionString, new RetryExecuterBase());
    }

    public ITotalStatisticsRepository BuildTotalStatisticsRepository(string sqlConnectionString)
    {
        ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));

        return new TotalStatisticsRepositoryPostgre(sqlConnectionString, new RetryExecuterBase());
    }

    public ILinkParserTotalsRepository BuildLinkParserTotalsRepository(string sqlConnectionString)
    {
        ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));

        return new LinkParserTotalsRepositoryPostgre(sqlConnectionString, new RetryExecuterBase());
    }

    public IInternalDocumentMappingRepository BuildIInternalDocumentMappingRepository(string sqlConnectionString, string databaseName)
    {
        ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
        ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

        // Performs the same rewrite as for the failed-item retry repository: parse, replace the
        // database with the lowercased name, then rebuild the string.
        var connectionStringBuilder = new NpgsqlConnectionStringBuilder(sqlConnectionString);

        connectionStringBuilder.Database = databaseName.ToLower();

        var connectionString = connectionStringBuilder.ConnectionString;

        return new InternalDocumentMappingPostgre(connectionString, new RetryExecuterBase());
    }
}
