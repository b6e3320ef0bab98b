/*
 * Backs the Vault semaphores with PostgreSQL, naming them from a hash of the export service
 * account email, so processes using the same account share the same slots.
 */
using System.Data.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.PostgreSql;
using Npgsql;
using StringUtil = MelveVia.Migrate.Common.StringUtil;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultSemaphoreManagerPostgreSql : VaultSemaphoreManagerBase
{
    public VaultSemaphoreManagerPostgreSql(Configuration configuration) : base(configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        ConfigurePostgreSqlLocking(configuration);
    }

    private void ConfigurePostgreSqlLocking(Configuration config)
    {
        (string matterName, string exportName) = BuildLockNames(config.ExportGoogleServiceAccountEmail);

        // The connection object is used only to read back its connection string, which each
        // factory below captures to open its own wrapped connection.
        DbConnection sqlConnection = new NpgsqlConnection(config.SqlConnectionString);
        string connectionString = sqlConnection.ConnectionString;

        // The matter semaphore has 60 slots regardless of configuration.
        _semaphoreMatter = new PgDistributedSemaphore(
            matterName,
            60,
            () => new NpgsqlConnectionWrapper(connectionString),
            10
        );

        // Export and download slots follow the configured concurrent export limit.
        _semaphoreExport = new PgDistributedSemaphore(
            exportName,
            config.GoogleVaultExportConcurrentExportLimit,
            () => new NpgsqlConnectionWrapper(connectionString),
            10
        );
    }

    /// <summary>
    /// Generates distributed lock names based on the provided service account ID.
    /// </summary>
    /// <param name="serviceAccountId">The identifier for the service account, used as part of the lock names.</param>
    public static (string matterName, string exportName) BuildLockNames(string serviceAccountId)
    {
        // An empty id throws. The SHA1 hash gives both names one fixed-length suffix per account.
        ThrowIf.Argument.IsEmpty(serviceAccountId);
        string sha1Sum = StringUtil.SHA1(serviceAccountId);
        return (
            $"Global\\GoogleVaultMatterSemaphore-{sha1Sum}",
            $"Global\\GoogleVaultExportSemaphore-{sha1Sum}"
        );
    }
}
