using ObbeNo.DataAccess.DbManager.Interfaces;

namespace ObbeNo.DataAccess.DbManager.Postgre;

/// <summary>
/// The domains' tables are part of the main database's schema.
/// </summary>
public class DomainSqlDbManagerPostgre : IDomainSqlDbManager
{
    private readonly IConnectionFactory _connectionFactory;

    public DomainSqlDbManagerPostgre(IConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public void EnsureAllDatabasesUpToDate(bool force)
    {
        MainDatabaseSchema.EnsureUpToDate(_connectionFactory, force);
    }
}
