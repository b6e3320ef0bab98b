namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using MelveVia.Migrate.Common;
    using Dapper;

    /// <example>
    /// A derived datbase repository that fetches a list of auth entries and can execute a SP:
    /// <code>
    ///     public class AuthDataRepository : BaseRepository[AuthDataEntry] {
    ///
    ///         public IList[AuthDataEntry] GetList(int connectionId)
    ///         {
    ///             return GetList["GetAuthEntries"](new { ConnectionId = connectionId });
    ///         }
    ///
    ///         public void DeleteEntries(int connectionId)
    ///         {
    ///             Execute("DeleteAuthEntries", new { ConnectionId = connectionId });
    ///         }
    ///     }
    /// </code>
    /// </example>
    /// <seealso cref="BaseTextQueryRepository[TEntry]" />
    /// <typeparam name="TEntry">Object that corresponds to a service entry per the database schema</typeparam>
    public abstract class BaseRepository<TEntry> where TEntry : class, new()
    {
        /// <summary>
        /// Each call opens a fresh connection inside the retry delegate, so every retry attempt
        /// runs on a new connection.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter;
        private readonly string _sqlConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRepository{TEntry}"/> class.
        /// </summary>
        /// <param name="connectionString">Sql connection string.</param>
        /// <param name="retryExecuter">Retry executer.</param>
        protected BaseRepository(string connectionString, IRetryExecuter retryExecuter)
        {
            _sqlConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        /// <summary>
        /// Generic "Execute" that does not return anything.
        /// </summary>
        /// <param name="sp">Stored procedure being executed.</param>
        /// <param name="parameters">Arguments to the stored procedure.</param>
        protected void Execute(string sp, object parameters)
        {
            // The false argument is passed only on calls that return no value.
            _retryExecuter.Execute(() =>
            {
                using (var conn = CreateConnection())
                {
                    conn.Open();
                    conn.Execute(sp, parameters, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(sp), false);
        }

        /// <summary>
        /// Generic "select *" from table or view results.
        /// </summary>
        /// <typeparam name="T">Return type for the query.</typeparam>
        /// <param name="sp">Stored procedure being executed.</param>
        /// <param name="parameters">Arguments to the stored procedure.</param>
        /// <returns>List of type [T].</returns>
        protected IList<T> GetList<T>(string sp, object parameters)
            where T : class
        {
            return _retryExecuter.Execute(() =>
            {
                using (var conn = CreateConnection())
                {
                    conn.Open();
                    // ToList runs inside the using block, so every row is read before the
                    // connection is disposed.
                    return conn.Query<T>(sp, parameters, commandType: CommandType.StoredProcedure).ToList();
                }
            }, QueryLogInfo(sp));
        }

        /// <summary>
        /// Executes stored procedure and expects a single row and returns it as type [T].
        /// </summary>
        /// <param name="sp">Stored procedure being executed.</param>
        /// <param name="parameters">Arguments to the stored procedure.</param>
        /// <returns>TEntry.</returns>
        protected TEntry ExecuteQuerySingle(string sp, object parameters)
        {
            return _retryExecuter.Execute(
                () =>
                {
                    using (var conn = CreateConnection())
                    {
                        conn.Open();
                        // More than one row throws an exception, which goes through the retry
                        // executer. No rows gives null.
                        return conn.Query<TEntry>(sp, parameters, commandType: CommandType.StoredProcedure).SingleOrDefault();
                    }
                }, QueryLogInfo(sp));
        }

        /// <summary>
        /// Runs stored procedure and expects a single item in return as type [T].
        /// </summary>
        /// <typeparam name="TValue">Return type for the query.</typeparam>
        /// <param name="sp">Stored procedure being executed.</param>
        /// <param name="parameters">Arguments to the stored procedure.</param>
        /// <returns>TValue.</returns>
        protected TValue ExecuteScalar<TValue>(string sp, object parameters)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var conn = CreateConnection())
                {
                    conn.Open();
                    // Dapper converts the first column of the first row to TValue. For a value
                    // type with no row, the result is default(TValue).
                    return conn.ExecuteScalar<TValue>(sp, parameters, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(sp));
        }

        /// <summary>
        /// Creates a sql connection.
        /// </summary>
        /// <returns>A database connection.</returns>
        protected IDbConnection CreateConnection()
        {
            // A new connection is created on every call. The caller owns it and must dispose it.
            return new System.Data.SqlClient.SqlConnection(_sqlConnectionString);
        }

        /// <summary>
        /// Gets query log info from query string.
        /// </summary>
        /// <param name="query">Query string.</param>
        /// <returns>Query info.</returns>
        protected string QueryLogInfo(string query)
        {
            // Used for the retry log text, for example "Sql query: MigrateGetAuthDataEntries".
            return "Sql query: " + query;
        }
    }
}
