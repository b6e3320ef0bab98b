using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Medallion.Threading.Redis;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultSemaphoreManagerRedis : VaultSemaphoreManagerBase
{
    public VaultSemaphoreManagerRedis(Configuration configuration) : base(configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        ConfigureRedisLocking(configuration);
    }

    private void ConfigureRedisLocking(Configuration config)
    {
        // Same account hash as the other stores, so lock names match across implementations.
        string sha1Sum = MelveVia.Migrate.Common.StringUtil.SHA1(config.ExportGoogleServiceAccountEmail);
        StackExchange.Redis.ConnectionMultiplexer connectionMultiplexer =
            RedisConnectionHelper.GetCachedConnection(config,
                sha1Sum); // Normally we would create one per execution, but we need to share the connection between locks so we resuse a cached one

        // The matter pool is fixed at 60 slots, matching the other stores.
        _semaphoreMatter =
            new RedisDistributedSemaphore($"Global\\GoogleVaultMatterSemaphore-{sha1Sum}", 60,
                connectionMultiplexer.GetDatabase()); // Pass a resued cached connection so this specific lock uses a shared one

        _semaphoreExport =
            new RedisDistributedSemaphore($"Global\\GoogleVaultExportSemaphore-{sha1Sum}",
                config.GoogleVaultExportConcurrentExportLimit,
                connectionMultiplexer.GetDatabase()); // Pass a resued cached connection so this specific lock uses a shared one
    }
}
