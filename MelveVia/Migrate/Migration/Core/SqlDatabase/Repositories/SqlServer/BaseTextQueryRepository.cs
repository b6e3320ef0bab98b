/*
 * Base class for repositories that run inline SQL text rather than stored procedures. Like
 * BaseRepository, it opens a fresh SqlConnection for each retry attempt inside the injected
 * executer. The log label comes from a caller-given title rather than the SQL text, which keeps
 * long scripts out of the label.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MelveVia.Migrate.Common;
using Dapper;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    public abstract class BaseTextQueryRepository<TEntry>
        where TEntry : class, new()
    {
        private readonly IRetryExecuter _retryExecuter;
        private readonly string _connectionString;

        protected BaseTextQueryRepository(string connectionString, IRetryExecuter retryExecuter)
        {
            // The ThrowIf checks run first; the null-coalescing throws below still guard the
            // assignments.
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        protected void ExecuteTextQuery(string query, object parameters, string queryTitle)
        {
            _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();
                db.Open();
                // CommandType.Text makes Dapper send the query string as SQL text rather than as a
                // procedure name.
                db.Execute(query, parameters, commandType: CommandType.Text);
            }, QueryLogInfo(queryTitle), false, false);
        }

        protected TEntry ExecuteTextQuerySingle(string databaseName, string query, object parameters, string queryTitle)
        {
            return _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();

                db.Open();
                // ChangeDatabase needs an open connection, so it must follow Open; the query then
                // runs against databaseName instead of the connection string's default.
                db.ChangeDatabase(databaseName);

                // Yields null when no row matches and throws on more than one row.
                return db.Query<TEntry>(query, parameters, commandType: CommandType.Text).SingleOrDefault();
            }, QueryLogInfo(queryTitle));
        }

        protected IDbConnection CreateConnection() => new SqlConnection(_connectionString);

        protected string QueryLogInfo(string query) => "Query: " + query;
    }
}
