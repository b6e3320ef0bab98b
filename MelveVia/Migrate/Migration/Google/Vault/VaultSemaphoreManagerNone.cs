/*
 * Manager for the None method: its base flag stays false, so it never acquires a semaphore or
 * waits.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Medallion.Threading.Redis;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultSemaphoreManagerNone : VaultSemaphoreManagerBase
{
    public VaultSemaphoreManagerNone(Configuration configuration) : base(configuration)
    {

    }
}
