using MelveVia.Migrate.Common;
using Npgsql;
using System.Data;
using System.Globalization;

namespace ObbeNo.DataAccess;

/// <summary>
/// The PostgreSQL connection factory. The connection string is read once, from the connection
/// string provider, when the factory is built.
/// </summary>
public class PostgreConnectionFactory : IConnectionFactory
{
    public PostgreConnectionFactory(IConnectionStringProvider connectionStringProvider)
    {
        ArgumentNullException.ThrowIfNull(connectionStringProvider);
        ConnectionString = connectionStringProvider.GetConnectionString();
    }

    public string ConnectionString { get; }

    public DatabaseProvider DatabaseProvider => DatabaseProvider.Postgre;

    public IDbConnection CreateConnection()
    {
        var connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    public IDbConnection CreateConnection(string databaseName)
    {
        ArgumentException.ThrowIfNullOrEmpty(databaseName);

        // The engine creates its per-batch databases under the lowercased name.
        var builder = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = databaseName.ToLower(CultureInfo.InvariantCulture) };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        connection.Open();
        return connection;
    }
}
