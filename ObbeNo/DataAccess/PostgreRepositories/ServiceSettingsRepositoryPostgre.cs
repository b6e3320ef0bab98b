using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ServiceSettingsRepositoryPostgre : RepositoryPostgreBase, IServiceSettingsRepository
{
    public ServiceSettingsRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
