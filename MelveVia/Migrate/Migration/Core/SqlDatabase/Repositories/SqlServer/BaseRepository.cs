/*
 * Base class for repositories that run SQL Server stored procedures through Dapper. Each helper
 * wraps its work in the injected retry executer and labels it "Query: " plus the procedure name.
 * Every attempt opens a new SqlConnection and disposes it when the attempt ends, so a retry never
 * reuses a broken connection. Execute passes two extra false arguments to the executer, which the
 * query helpers do not pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MelveVia.Migrate.Common;
using Dapper;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    public abstract class BaseRepository<TEntry>
        where TEntry : class, new()
    {
        private readonly IRetryExecuter _retryExecuter;
        private readonly string _connectionString;

        protected BaseRepository(string connectionString, IRetryExecuter retryExecuter)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        protected void Execute(string sp, object parameters)
        {
            _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();
                db.Open();
                db.Execute(sp, parameters, commandType: CommandType.StoredProcedure);
            }, QueryLogInfo(sp), false, false);
        }

        protected IList<T> GetList<T>(string sp, object parameters) where T : class
        {
            return _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();
                db.Open();
                // ToList runs inside the using block, so all rows are read before the connection
                // is disposed.
                return db.Query<T>(sp, parameters, commandType: CommandType.StoredProcedure).ToList();
            }, QueryLogInfo(sp));
        }

        protected TEntry ExecuteQuerySingle(string sp, object parameters)
        {
            return _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();
                db.Open();
                // Returns null for zero rows and throws if the procedure returns more than one
                // row.
                return db.Query<TEntry>(sp, parameters, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }, QueryLogInfo(sp));
        }

        protected TValue ExecuteScalar<TValue>(string sp, object parameters)
        {
            return _retryExecuter.Execute(() =>
            {
                using IDbConnection db = CreateConnection();
                db.Open();
                // Dapper takes the first column of the first row and converts it to TValue.
                return db.ExecuteScalar<TValue>(sp, parameters, commandType: CommandType.StoredProcedure);
            }, QueryLogInfo(sp));
        }

        /// <summary>
        /// Returns an unopened connection, so each caller opens it itself.
        /// </summary>
        protected IDbConnection CreateConnection() => new SqlConnection(_connectionString);

        protected string QueryLogInfo(string query) => "Query: " + query;
    }
}
