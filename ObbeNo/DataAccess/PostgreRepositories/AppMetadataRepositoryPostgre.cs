/*
 * Builds the metadata repository on the shared base's connection factory, from which each value
 * query opens its connection.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AppMetadataRepositoryPostgre : RepositoryPostgreBase, IAppMetadataRepository
{
    public AppMetadataRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
