namespace ObbeNo.Domain.Utils;

public interface IVaultSemaphorePostgreSqlHelper
{
    /// <summary>
    /// Empties the table of the Google Vault export semaphores, whose holders do not outlive a
    /// restart of the primary service.
    /// </summary>
    void TruncateLockTable();
}
