/*
 * Hands out Npgsql commands, connections and parameters typed as the ADO.NET interfaces, so
 * database code can work without naming the provider; a connection or transaction passed to a
 * command must be an Npgsql object.
 */
using System.Data;
using Npgsql;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Creates PostgreSQL objects behind the provider-neutral ADO.NET interfaces. Connections come
    /// from the shared data source of their connection string (NpgsqlDataSourceCache).
    /// </summary>
    public class SqlPostgreTypeHelper : IDbTypeHelper
    {
        public IDbCommand GetCommand()
        {
            return new NpgsqlCommand();
        }

        public IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction? transaction = null)
        {
            // The casts throw InvalidCastException for a connection or transaction of another
            // provider; a null transaction stays null and the command runs outside one.
            return new NpgsqlCommand(commandText, (NpgsqlConnection)connection, (NpgsqlTransaction)transaction);
        }

        public IDbConnection GetConnection()
        {
            // This connection has no connection string; the caller sets one before opening it.
            return new NpgsqlConnection();
        }

        public IDbConnection GetConnection(string connectionString)
        {
            return NpgsqlDataSourceCache.GetDataSource(connectionString).CreateConnection();
        }

        public IDbDataParameter GetParameter()
        {
            return new NpgsqlParameter();
        }

        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
        {
            return new NpgsqlParameter { ParameterName = parameterName, Direction = direction };
        }

        public IDbDataParameter GetParameter(string parameterName, object value)
        {
            return new NpgsqlParameter(parameterName, value);
        }
    }
}
