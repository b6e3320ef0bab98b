/*
 * Builds ADO.NET connections, parameters and commands behind System.Data interfaces, so callers
 * never name a concrete provider. The command overload optionally attaches a transaction, which
 * defaults to null.
 */
using System.Data;

namespace MelveVia.Migrate.Common
{
    public interface IDbTypeHelper
    {
        IDbConnection GetConnection();
        IDbConnection GetConnection(string connectionString);
        IDbDataParameter GetParameter();
        IDbDataParameter GetParameter(string parameterName, ParameterDirection direction);
        IDbDataParameter GetParameter(string parameterName, object value);
        IDbCommand GetCommand();
        IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction? transaction = null);
    }
}
