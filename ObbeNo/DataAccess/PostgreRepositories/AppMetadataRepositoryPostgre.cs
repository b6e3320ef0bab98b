using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class AppMetadataRepositoryPostgre : RepositoryPostgreBase, IAppMetadataRepository
{
    public AppMetadataRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
