using MelveVia.Migrate.Common;
using System.Data;

namespace ObbeNo.DataAccess;

/// <summary>
/// Hands out the main database's connection string and opens connections to it, or to one of
/// the per-batch databases on the same server.
/// </summary>
public interface IConnectionFactory
{
    string ConnectionString { get; }

    DatabaseProvider DatabaseProvider { get; }

    /// <summary>
    /// Opens a connection to the main database.
    /// </summary>
    IDbConnection CreateConnection();

    /// <summary>
    /// Opens a connection to another database on the same server, such as the database that the
    /// engine keeps for one batch (named after the batch id, lowercased).
    /// </summary>
    IDbConnection CreateConnection(string databaseName);
}
