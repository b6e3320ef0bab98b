namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// Thrown when the PostgreSQL semaphore cannot take or give back a slot, after its retries.
/// </summary>
[Serializable]
public class PgDistributedSemaphoreException : Exception
{
    public PgDistributedSemaphoreException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
