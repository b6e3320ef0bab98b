/*
 * Contains nothing beyond a constructor passing the connection factory to the Postgre repository
 * base.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class CryptoManagerRepositoryPostgre : RepositoryPostgreBase, ICryptoManagerRepository
{
    public CryptoManagerRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
