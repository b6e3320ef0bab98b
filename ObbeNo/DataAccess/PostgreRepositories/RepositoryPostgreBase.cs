using System.Data;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Base of the PostgreSQL repositories: each call opens its own connection from the connection
/// factory and runs plain, parameterized SQL through Dapper.
/// </summary>
public abstract class RepositoryPostgreBase
{
    protected RepositoryPostgreBase(IConnectionFactory connectionFactory)
    {
        ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    protected IConnectionFactory ConnectionFactory { get; }

    protected IDbConnection OpenConnection() => ConnectionFactory.CreateConnection();
}
