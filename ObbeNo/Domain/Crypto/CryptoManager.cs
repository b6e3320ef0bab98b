using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.Crypto;

/// <summary>
/// The secrets kept in the main database under the services' own encryption are the migration
/// items' passwords: those still in plain text are encrypted with the latest version.
/// </summary>
public class CryptoManager : ICryptoManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(CryptoManager));

    private readonly IMigrationItemRepository _migrationItemRepository;

    public CryptoManager(IMigrationItemRepository migrationItemRepository)
    {
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
    }

    public bool ReEncryptData()
    {
        try
        {
            var count = _migrationItemRepository.EncryptPlaintextPasswords();
            Logger.Info("Encrypted {0} migration item passwords with version {1}", count, GlobalConsts.LATEST_ENCRYPTION_VERSION);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to encrypt the stored data again");
            return false;
        }
    }
}
