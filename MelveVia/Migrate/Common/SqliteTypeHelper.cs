/*
 * Hands out System.Data.SQLite commands, connections and parameters typed as the ADO.NET
 * interfaces, with the same methods as the PostgreSQL helper, so either store can sit behind
 * IDbTypeHelper.
 */
using System.Data;
using System.Data.SQLite;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Creates SQLite objects behind the provider-neutral ADO.NET interfaces.
    /// </summary>
    public class SqliteTypeHelper : IDbTypeHelper
    {
        public IDbCommand GetCommand()
        {
            return new SQLiteCommand();
        }

        public IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction? transaction = null)
        {
            return new SQLiteCommand(commandText, (SQLiteConnection)connection, (SQLiteTransaction)transaction);
        }

        public IDbConnection GetConnection()
        {
            return new SQLiteConnection();
        }

        public IDbConnection GetConnection(string connectionString)
        {
            // Unlike the PostgreSQL helper, each call builds a new connection straight from the
            // string, with no shared data source.
            return new SQLiteConnection(connectionString);
        }

        public IDbDataParameter GetParameter()
        {
            return new SQLiteParameter();
        }

        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
        {
            // Only the name and direction are set; the value stays unset until the caller assigns
            // it.
            return new SQLiteParameter(parameterName) { Direction = direction };
        }

        public IDbDataParameter GetParameter(string parameterName, object value)
        {
            return new SQLiteParameter(parameterName, value);
        }
    }
}
