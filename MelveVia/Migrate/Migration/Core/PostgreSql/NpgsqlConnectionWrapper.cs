/*
 * Owns an NpgsqlConnection built from a connection string, and hands out transaction and command
 * wrappers bound to that connection. Open must be called before commands execute, and Dispose
 * releases the connection.
 */
using System;
using Npgsql;
using System.Data;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public class NpgsqlConnectionWrapper : IDbConnectionWrapper
    {
        private readonly NpgsqlConnection _conn;

        public NpgsqlConnectionWrapper(string connectionString)
        {
            // Whitespace-only strings are rejected here, before Npgsql parses the string.
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentException("Connection string cannot be null or empty.", nameof(connectionString));

            _conn = new NpgsqlConnection(connectionString);
        }

        public void Open() => _conn.Open();
        public void Close() => _conn.Close();

        public void Dispose() => _conn.Dispose();

        public IDbTransactionWrapper BeginTransaction(IsolationLevel level)
            => new NpgsqlTransactionWrapper(_conn.BeginTransaction(level));

        public IDbCommandWrapper CreateCommand(string commandText)
            => new NpgsqlCommandWrapper(new NpgsqlCommand(commandText, _conn));
    }
}
