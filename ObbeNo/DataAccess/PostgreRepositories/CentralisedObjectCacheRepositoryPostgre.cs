/*
 * Holds only a constructor that forwards the connection factory to the Postgre repository base
 * class.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class CentralisedObjectCacheRepositoryPostgre : RepositoryPostgreBase, ICentralisedObjectCacheRepository
{
    public CentralisedObjectCacheRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
