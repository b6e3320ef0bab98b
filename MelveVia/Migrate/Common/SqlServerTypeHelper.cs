/*
 * Supplies SQL Server versions of the provider-neutral ADO.NET command, connection and parameter
 * objects, so code working through IDbTypeHelper never names SqlClient types. Each method builds a
 * new object, fills only the properties it is given and returns it; nothing is shared or kept
 * between calls.
 */
using System.Data;
using System.Data.SqlClient;

namespace MelveVia.Migrate.Common {
    public class SqlServerTypeHelper : IDbTypeHelper
    {
        public SqlServerTypeHelper() {
        }

        public IDbCommand GetCommand() {
        return new SqlCommand();
        }

        /// <summary>
        /// Connection and transaction are assigned through IDbCommand, which accepts the
        /// interface-typed arguments directly; the default null transaction leaves the command
        /// outside any transaction.
        /// </summary>
        public IDbCommand GetCommand(IDbConnection connection, string commandText,
            IDbTransaction transaction = null)
        {
            SqlCommand rVal = new SqlCommand();
            rVal.CommandText = commandText;
            ((IDbCommand)rVal).Connection = connection;
            ((IDbCommand)rVal).Transaction = transaction;
            return rVal;
        }

        public IDbConnection GetConnection() {
            return new SqlConnection();
        }
        public IDbConnection GetConnection(string connectionString) {
            return new SqlConnection(connectionString);
        }
        public IDbDataParameter GetParameter() {
            return new SqlParameter();
        }
        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction) {
            SqlParameter rval = new SqlParameter();
            rval.ParameterName = parameterName;
            rval.Direction = direction;
            return rval;
        }

        /// <summary>
        /// No database type is set here, so SqlClient infers it from the value supplied.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value) { 
            SqlParameter rVal = new SqlParameter();
            rVal.ParameterName = parameterName;
            rVal.Value = value;
            return rVal;
        }
    }
}
