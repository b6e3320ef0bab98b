/*
 * Binds the user migration time repository interface to the PostgreSQL base; the class declares
 * nothing beyond its constructor.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class UserMigrationTimeRepositoryPostgre : RepositoryPostgreBase, IUserMigrationTimeRepository
{
    public UserMigrationTimeRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }
}
