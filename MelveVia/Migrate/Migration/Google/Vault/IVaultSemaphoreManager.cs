namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IVaultSemaphoreManager
{
    /// <summary>
    /// Locks are kept per request type, so different kinds of request can be throttled separately.
    /// </summary>
    List<string> GetSemaphoreLocks(VaultRequestType requestType);
    void StartTimer(string timerId);
    VaultSemaphoreTimer GetTimer(string timerId);

    /// <summary>
    /// This method allows us to wait for all timers to complete as a blocking call. In the event all timers are
    /// already completed, this method should just be a no op
    /// </summary>
    void WaitOnTimersCompleting(int timeout = 62000);
}
