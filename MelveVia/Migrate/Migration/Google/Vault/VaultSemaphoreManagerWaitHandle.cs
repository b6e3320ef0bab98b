/*
 * Backs the Vault semaphores with named wait-handle semaphores, which the Medallion library shares
 * among processes on the same machine. The matter semaphore has 60 slots and the export semaphore
 * takes the configured concurrent export limit; both are named from the hashed service account
 * email.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Medallion.Threading.WaitHandles;
using StringUtil = MelveVia.Migrate.Common.StringUtil;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultSemaphoreManagerWaitHandle : VaultSemaphoreManagerBase
{
    public VaultSemaphoreManagerWaitHandle(Configuration configuration) : base(configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        ConfigureWaitHandleLocking(configuration);
    }

    private void ConfigureWaitHandleLocking(Configuration config)
    {
        string sha1Sum = StringUtil.SHA1(config.ExportGoogleServiceAccountEmail); // Prevents key length limitations
        _semaphoreMatter = new WaitHandleDistributedSemaphore($"Global\\GoogleVaultMatterSemaphore-{sha1Sum}", 60);

        _semaphoreExport = new WaitHandleDistributedSemaphore($"Global\\GoogleVaultExportSemaphore-{sha1Sum}",
            config.GoogleVaultExportConcurrentExportLimit);
    }
}
