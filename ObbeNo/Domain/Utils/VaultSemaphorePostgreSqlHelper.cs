using Dapper;
using ObbeNo.DataAccess;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// The Google Vault semaphores that the workers hold in PostgreSQL count their holders in the
/// table "DistributedSemaphore" (PgDistributedSemaphore, part 011).
/// </summary>
public class VaultSemaphorePostgreSqlHelper : IVaultSemaphorePostgreSqlHelper
{
    private readonly IConnectionFactory _connectionFactory;

    public VaultSemaphorePostgreSqlHelper(IConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public void TruncateLockTable()
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Execute("TRUNCATE TABLE \"DistributedSemaphore\"");
    }
}
