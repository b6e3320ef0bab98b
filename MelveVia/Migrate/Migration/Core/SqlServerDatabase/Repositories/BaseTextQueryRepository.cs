namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Repositories
{
    using System;
    using System.Data;
    using MelveVia.Migrate.Common;
    using Dapper;

    /// <example>
    /// A derived datbase repository that fetches a list of auth entries and can execute a SP:
    /// <code>
    ///     public class AuthDataRepository : BaseTextQueryRepository[AuthDataEntry] {
    ///
    ///         public void CalcSomeStats(int connectionId)
    ///         {
    ///             ExecuteTextQuery("update stats set val = 12 where connectionId = @connectionId");
    ///         }
    ///
    ///         public void DeleteEntries(int connectionId)
    ///         {
    ///             ExecuteTextQuery("delete from auth_entries where id = @connectionId");
    ///         }
    ///     }
    /// </code>
    /// </example>
    /// <seealso cref="BaseRepository[TEntry]" />
    /// <typeparam name="TEntry">Object that corresponds to a service entry per the database schema.</typeparam>
    public abstract class BaseTextQueryRepository<TEntry>
        where TEntry : class, new()
    {
        /// <summary>
        /// Defines the _retryExecuter.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter;

        /// <summary>
        /// Defines the _sqlConnectionString.
        /// </summary>
        private readonly string _sqlConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTextQueryRepository{TEntry}"/> class.
        /// </summary>
        /// <param name="connectionString">Sql connection string.</param>
        /// <param name="retryExecuter">Retry object.</param>
        protected BaseTextQueryRepository(string connectionString, IRetryExecuter retryExecuter)
        {
            // Rejects empty strings here, which the null-coalescing throw below would not catch.
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            _sqlConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        /// <summary>
        /// Executes a text query against the database.
        /// </summary>
        /// <param name="query">Text query to execute.</param>
        /// <param name="parameters">Parameters to the query.</param>
        /// <param name="queryTitle">Query title for logs.</param>
        protected void ExecuteTextQuery(string query, object parameters, string queryTitle)
        {
            _retryExecuter.Execute(() =>
            {
                using (var conn = CreateConnection())
                {
                    conn.Open();
                    // Runs as plain command text. Values must go through parameters, not be
                    // concatenated into the query.
                    conn.Execute(query, parameters);
                }
            }, QueryLogInfo(queryTitle), false);
        }

        /// <summary>
        /// Executes a text query and expects a single result in return.
        /// </summary>
        /// <param name="databaseName">Database name.</param>
        /// <param name="query">Query to execute against database.</param>
        /// <param name="parameters">Parameters to the query.</param>
        /// <param name="queryTitle">Query title for logs.</param>
        /// <returns>Resulting single value.</returns>
        protected TEntry ExecuteTextQuerySingle(string databaseName, string query, object parameters, string queryTitle)
        {
            return _retryExecuter.Execute(
                () =>
                {
                    using (var conn = CreateConnection())
                    {
                        conn.Open();
                        // Switches database on this connection only. Every call reconnects to the
                        // database named in the connection string.
                        conn.ChangeDatabase(databaseName);
                        // Returns null for no rows and throws for more than one.
                        return conn.QuerySingleOrDefault<TEntry>(query, parameters, commandType: CommandType.Text);
                    }
                }, QueryLogInfo(queryTitle));
        }

        /// <summary>
        /// Creates a sql connection.
        /// </summary>
        /// <returns>Created connection.</returns>
        protected IDbConnection CreateConnection()
        {
            return new System.Data.SqlClient.SqlConnection(_sqlConnectionString);
        }

        /// <summary>
        /// Gets query log info from query string.
        /// </summary>
        /// <param name="query">Query string.</param>
        /// <returns>Query info.</returns>
        protected string QueryLogInfo(string query)
        {
            return "Sql query: " + query;
        }
    }
}
