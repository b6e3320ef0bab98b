using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.TotalStats;
using Npgsql;
using ObbeNo.DataAccess;

namespace ObbeNo.Domain.TotalStatistics;

/// <summary>
/// Builds the engine's total statistics reader, schema helper and collector of a batch. The
/// totals sit in the batch's own database (named after its id, lowercased) on the server of the
/// main database.
/// </summary>
public class TotalStatisticsFactory : ITotalStatisticsFactory
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly IRepositoryFactory _repositoryFactory;

    public TotalStatisticsFactory(IConnectionFactory connectionFactory, IRepositoryFactory repositoryFactory)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    public ITotalStatisticsReader GetReader(Guid configurationId)
    {
        return new TotalStatisticsReader(configurationId, _connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
    }

    public ITotalStatisticsSchemaHelper GetSchemaHelper(Guid configurationId)
    {
        return new TotalStatisticsSchemaHelper(configurationId, _connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
    }

    public ITotalStatisticsCollector GetCollector(Guid configurationId, Guid? id = null)
    {
        var batchDatabase = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString) { Database = configurationId.ToString().ToLower() };
        return new TotalStatisticsCollector(_repositoryFactory, batchDatabase.ConnectionString, id);
    }

    /// <summary>
    /// The engine's collector has no linked-server form, so the import domain changes nothing here.
    /// </summary>
    public ITotalStatisticsCollector GetCollector(Guid configurationId, string importDomain, Guid? id = null)
    {
        return GetCollector(configurationId, id);
    }
}
