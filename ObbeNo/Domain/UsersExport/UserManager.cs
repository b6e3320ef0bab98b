using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.UsersExport;

public class UserManager : IUserManager
{
    private readonly IMigrationItemRepository _migrationItemRepository;

    public UserManager(IMigrationItemRepository migrationItemRepository)
    {
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
    }

    public MigrationItemsSummaryInfo GetSummaryInfo(Guid configurationId)
    {
        var items = _migrationItemRepository.GetByConfigurationId(configurationId).ToList();
        return new MigrationItemsSummaryInfo { TotalCount = items.Count, MigrateCount = items.Count(i => i.Migrate) };
    }
}
