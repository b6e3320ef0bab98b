using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using Dapper;
using Npgsql;
using System;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

/// <summary>
/// Sets up the global migration database of an import domain, the one the Postgre repository
/// factory connects the failed-item retry and document mapping repositories to: its tables, the
/// composite types the repositories send arrays of, and the functions of
/// CustomPostgreDatabaseFunctions. Every step can run again on a database it already set up.
/// </summary>
public static class GlobalMigrationPostgreDatabaseCreator
{
    /// <summary>
    /// The key the global database's data sources are cached under.
    /// </summary>
    public const string GlobalDb = "GlobalMigrationDatabase";

    private const string Tables = @"
CREATE TABLE IF NOT EXISTS ""DomainFailedItemRetry"" (
    ""IdentityId"" bigserial PRIMARY KEY,
    ""Id"" text NOT NULL,
    ""ConfigurationId"" uuid NOT NULL,
    ""UserId"" text,
    ""UserExportName"" text,
    ""SourceIds"" text,
    ""MigrationItemType"" int NOT NULL,
    ""MigrationPlatformExport"" int NOT NULL
);
CREATE INDEX IF NOT EXISTS ""I_ConfigurationId_DomainFailedItemRetry"" ON ""DomainFailedItemRetry"" (""ConfigurationId"", ""UserId"");
-- The engine's InternalDocumentRecord rows, in the form its data access writes them.
CREATE TABLE IF NOT EXISTS ""InternalDocumentRecord"" (
    ""Id"" text PRIMARY KEY,
    ""UserId"" text,
    ""Name"" text,
    ""IsGoogleDocument"" boolean,
    ""OriginalLocation"" text,
    ""OriginalLocationHash"" text,
    ""DestinationLocation"" text,
    ""DestinationOwner"" text,
    ""DestinationId"" text,
    ""SourceId"" text,
    ""MimeType"" text,
    ""Timestamp"" timestamptz
);
CREATE INDEX IF NOT EXISTS ""I_OriginalLocationHash_InternalDocumentRecord"" ON ""InternalDocumentRecord"" (""OriginalLocationHash"");
CREATE INDEX IF NOT EXISTS ""I_UserId_InternalDocumentRecord"" ON ""InternalDocumentRecord"" (""UserId"");
DO $$ BEGIN
    IF to_regtype('failed_item_retry_postge') IS NULL THEN
        CREATE TYPE failed_item_retry_postge AS (""Id"" text, ""ConfigurationId"" uuid, ""UserId"" text, ""UserExportName"" text,
            ""SourceIds"" text, ""MigrationItemType"" int, ""MigrationPlatformExport"" int);
    END IF;
    IF to_regtype('identity_big_integer_postgre') IS NULL THEN
        CREATE TYPE identity_big_integer_postgre AS (""Id"" bigint);
    END IF;
END $$;";

    /// <summary>
    /// The database name is lowercased, as the repository factory does when it connects.
    /// </summary>
    public static void Create(string sqlConnectionString, string databaseName)
    {
        ThrowIf.Argument.IsEmpty(sqlConnectionString, nameof(sqlConnectionString));
        ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

        string database = databaseName.ToLower();
        new DbSchemaSaverPostgre<NpgsqlConnection, NpgsqlCommand>(sqlConnectionString, database).CreateDatabase();
        string connectionString = new NpgsqlConnectionStringBuilder(sqlConnectionString) { Database = database }.ConnectionString;

        using (var connection = new NpgsqlConnection(connectionString))
        {
            connection.Open();
            connection.Execute(Tables);
            foreach (Func<string> function in new Func<string>[]
                     {
                         CustomPostgreDatabaseFunctions.AddOrUpdateItemsDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.GetItemsDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.DeleteItemsDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.DeleteItemsForConfigurationDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.DeleteItemsForUserDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.GetFailedItemTypesByUserDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.GetFailedItemTypesForUserDomainFailedItemRetry,
                         CustomPostgreDatabaseFunctions.GetByConditionInternalDocumentRecord,
                         CustomPostgreDatabaseFunctions.GetInternalDocumentMappings,
                         CustomPostgreDatabaseFunctions.GetDeduplicatedInternalDocumentRecordsForUser,
                         CustomPostgreDatabaseFunctions.CountInternalDocumentMappingsForUser,
                         CustomPostgreDatabaseFunctions.DeleteInternalDocumentMappings,
                     })
            {
                connection.Execute(function());
            }
        }

        // Data sources built before the types existed have loaded the database's types without
        // them.
        NpgsqlDataSourceCache.InvalidateDatabase(sqlConnectionString, database);
    }
}
