/*
 * Runs PostgreSQL functions through Dapper, opening a new Npgsql connection for each call and
 * turning the parameter object's member names into a positional argument list. Most helpers build
 * a SELECT text with ParametersForQuery and run it inside the retry executer with an "Executed:"
 * log label. The streamed variant bypasses the retry. Results are mapped to TEntry, to a
 * caller-chosen type, or to a scalar.
 */
namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre
{
    using Common;
    using Dapper;
    using NLog;
    using Npgsql;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;

    public abstract class BaseRepositoryPostgre<TEntry>
        where TEntry : class, new()
    {
        private readonly IRetryExecuter _retryExecuter;

        protected readonly string _connectionString;

        protected BaseRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));
        }

        private static readonly Logger _logger = LogManager.GetLogger("Migration.Core.SqlDatabase.Repositories.Postgre.BaseRepositoryPostgre");

        protected void ExecuteFunction(string functionName, object parameters)
        {
            // The query text is built once, outside the retried delegate; parameter values are
            // bound by Dapper, not pasted into the text.
            var query = QueryToExecuteFunction(functionName, parameters);

            _retryExecuter.Execute(() =>
                {
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        // SELECT fn(...) returns the function result as a single column; the rows
                        // are read and discarded.
                        connection.Query(query, param: parameters, transaction: null, buffered: true, commandTimeout: null, commandType: null);
                    }
                }, ExecuteLogInfo(functionName), false);
        }

        protected IList<T> GetListFunction<T>(string functionName, object parameters)
            where T : class
        {
            return _retryExecuter.Execute(() =>
                {
                    var query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        return connection.Query<T>(query, param: parameters, transaction: null, buffered: true, commandTimeout: null, commandType: null).ToList();
                    }
                }, ExecuteLogInfo(functionName));
        }

        protected IEnumerable<T> GetListFunctionStreamed<T>(string functionName, object parameters, int timeout = 600)
            where T : class
        {
            // There is no retry here. As an iterator, nothing runs until enumeration starts, and
            // the connection stays open until the caller finishes or disposes the enumeration.
            // With buffered false, rows are read one at a time; the timeout is in seconds, 600 by
            // default.
            var query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
            using (var connection = CreateConnection())
            {
                connection.Open();
                foreach (var item in connection.Query<T>(query, param: parameters, transaction: null, buffered: false, commandTimeout: timeout, commandType: null))
                {
                    yield return item;
                }
            }
        }

        protected TEntry ExecuteFunctionSingle(string functionName, object parameters)
        {
            return _retryExecuter.Execute(() =>
                {
                    var query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        // SingleOrDefault gives null when there are no rows and throws when the
                        // function returns more than one row.
                        return connection.Query<TEntry>(query, param: parameters, transaction: null, buffered: true, commandTimeout: null, commandType: null).SingleOrDefault();
                    }
                }, ExecuteLogInfo(functionName));
        }

        protected TValue ExecuteFunctionScalar<TValue>(string functionName, object parameters)
        {
            return _retryExecuter.Execute(() =>
                {
                    var query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (var connection = CreateConnection())
                    {
                        connection.Open();
                        // ExecuteScalar reads the first column of the first row, converted to
                        // TValue.
                        return connection.ExecuteScalar<TValue>(query, param: parameters, transaction: null, commandTimeout: null, commandType: null);
                    }
                }, ExecuteLogInfo(functionName));
        }

        protected IDbConnection CreateConnection()
        {
            return new NpgsqlConnection(_connectionString);
        }

        protected string ExecuteLogInfo(string query)
        {
            return "Executed: " + query;
        }

        protected static string QueryToExecuteFunctionWithReturnedValue(string function, object parameters)
        {
            // SELECT * FROM expands a composite or set result into columns, so Dapper can map them
            // to properties by name. For example, melvevia.get_auth_datas with { p_connection_id,
            // p_identifier } becomes SELECT * FROM melvevia.get_auth_datas(@p_connection_id,
            // @p_identifier);
            var query = $"SELECT * FROM {function}({ParametersForQuery(parameters)});";
            _logger.Trace("Query to execute: {0}", query);
            return query;
        }

        protected static string QueryToExecuteFunction(string function, object parameters)
        {
            var query = $"SELECT {function}({ParametersForQuery(parameters)});";
            _logger.Trace("Query to execute: {0}", query);
            return query;
        }

        protected static string ParametersForQuery(object parameters)
        {
            // Null parameters yield an empty list, giving a call such as fn() with no arguments.
            // Arguments are positional, so their order follows the key or property order returned
            // here, not matching by name.
            var queryParams = string.Empty;
            if (parameters != null)
            {
                if (parameters is ExpandoObject)
                {
                    // An ExpandoObject is read through its dictionary keys, because reflection on
                    // its type would not list the dynamic members.
                    ICollection<string> keys = ((IDictionary<string, object>)(parameters as ExpandoObject)).Keys;
                    return string.Join(", ", keys.Select(c => "@" + c));
                }
                else
                {
                    List<PropertyInfo> properties = parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();
                    return string.Join(", ", properties.Select(c => "@" + c.Name));
                }
            }

            return queryParams;
        }
    }
}
