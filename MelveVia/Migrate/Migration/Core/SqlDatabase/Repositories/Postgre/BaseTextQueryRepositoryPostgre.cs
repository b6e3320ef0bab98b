/*
 * Runs caller-supplied SQL text against PostgreSQL through Dapper, each call on a new Npgsql
 * connection wrapped in the retry executer with an "Executed:" log label. Single-row reads can
 * target another logical database by name. Multi-statement work can run inside one transaction,
 * which is committed on success and rolled back otherwise.
 */
namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre
{
    using Common;
    using Dapper;
    using Npgsql;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    public abstract class BaseTextQueryRepositoryPostgre<TEntry>
        where TEntry : class, new()
    {
        private readonly IRetryExecuter _retryExecuter;

        private readonly string _connectionString;

        protected BaseTextQueryRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        protected void ExecuteTextQuery(string query, object parameters, string queryTitle)
        {
            _retryExecuter.Execute(() =>
                {
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        // Execute returns the affected row count, which is discarded here.
                        connection.Execute(query, parameters);
                    }
                }, QueryLogInfo(queryTitle));
        }

        protected void ExecuteInTransaction(Action<IDbConnection, IDbTransaction> work, string queryTitle)
        {
            // On a retry the whole delegate runs again with a new connection and transaction, so
            // work must tolerate being repeated from the start.
            _retryExecuter.Execute(() =>
                {
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        using (var transaction = connection.BeginTransaction())
                        {
                            // The flag records whether Commit completed; any exception from work
                            // or Commit leaves it false, so the finally block rolls back.
                            var success = false;
                            try
                            {
                                work(connection, transaction);
                                transaction.Commit();
                                success = true;
                            }
                            finally
                            {
                                if (!success)
                                {
                                    try
                                    {
                                        // Rollback errors are swallowed, so the original exception
                                        // from work or Commit is the one that reaches the retry
                                        // executer.
                                        transaction.Rollback();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }, QueryLogInfo(queryTitle));
        }

        protected TEntry ExecuteTextQuerySingle(string databaseName, string query, object parameters, string queryTitle)
        {
            return _retryExecuter.Execute(() =>
                {
                    using (var connection = CreateConnection(databaseName))
                    {
                        connection.Open();
                        // Returns null when no row matches; more than one row throws.
                        return connection.Query<TEntry>(query, param: parameters, transaction: null, buffered: true, commandTimeout: null, commandType: null).SingleOrDefault();
                    }
                }, QueryLogInfo(queryTitle));
        }

        /// <summary>
        /// A null or empty name uses the configured connection string as it is. Otherwise only
        /// Database is replaced, lowercased, so "Sales" connects to "sales" with the same host and
        /// credentials.
        /// </summary>
        protected IDbConnection CreateConnection(string databaseName = null)
        {
            // In Postgre, each logical database requires its own connection to be created.
            // To create a connection to a different logical database, the 'Database' property must be set.
            return string.IsNullOrEmpty(databaseName)
                ? new NpgsqlConnection(_connectionString)
                : new NpgsqlConnection(new NpgsqlConnectionStringBuilder(_connectionString) { Database = databaseName.ToLower() }.ConnectionString);
        }

        protected string QueryLogInfo(string query)
        {
            return "Executed: " + query;
        }
    }
}
