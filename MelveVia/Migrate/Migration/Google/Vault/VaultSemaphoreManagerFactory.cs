/*
 * Picks the semaphore manager subclass for the configured Vault semaphore datastore method and
 * logs the choice.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using Enums = MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Google.Vault;

public static class VaultSemaphoreManagerFactory
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(VaultSemaphoreManagerFactory));

    public static IVaultSemaphoreManager GetVaultSemaphoreManager(Configuration configuration)
    {
        // A null configuration throws before anything is logged.
        ThrowIf.Argument.IsNull(configuration);

        Logger.Debug(
            "Creating VaultSemaphoreManager of type {type}",
            configuration.GoogleVaultSemaphoreDatastoreMethod);

        // PostgreSql, PostgreSqlKeyStore and SQLServer all get the PostgreSQL manager, while
        // Redis, WaitHandle and None each get their own. Any other value throws
        // GoogleVaultExportException, so a new enum member must be mapped here before it can be
        // used.
        return configuration.GoogleVaultSemaphoreDatastoreMethod switch
        {
            // SQLServer is no longer supported and is treated as PostgreSql (see its member).
            Enums.GoogleVaultSemaphoreDatastoreMethod.PostgreSql or Enums.GoogleVaultSemaphoreDatastoreMethod.PostgreSqlKeyStore or Enums.GoogleVaultSemaphoreDatastoreMethod.SQLServer
                => new VaultSemaphoreManagerPostgreSql(configuration),

            Enums.GoogleVaultSemaphoreDatastoreMethod.Redis => new VaultSemaphoreManagerRedis(configuration),

            Enums.GoogleVaultSemaphoreDatastoreMethod.WaitHandle => new VaultSemaphoreManagerWaitHandle(configuration),

            Enums.GoogleVaultSemaphoreDatastoreMethod.None => new VaultSemaphoreManagerNone(configuration),

            _ => throw new GoogleVaultExportException("Unknown or unsupported datastore method.")
        };
    }
}
