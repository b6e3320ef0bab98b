/*
 * Adapts an NpgsqlCommand to IDbCommandWrapper, forwarding each call to it. ExecuteReader wraps
 * the resulting reader in NpgsqlDataReaderWrapper, and disposing the wrapper disposes the command.
 */
using System;
using Npgsql;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public class NpgsqlCommandWrapper : IDbCommandWrapper
    {
        private readonly NpgsqlCommand _cmd;
        public NpgsqlCommandWrapper(NpgsqlCommand cmd) 
            => _cmd = cmd ?? throw new ArgumentNullException(nameof(cmd));

        /// <summary>
        /// AddWithValue infers the database type from the runtime type of the value.
        /// </summary>
        public void AddParameter(string name, object value) 
            => _cmd.Parameters.AddWithValue(name, value);

        public int ExecuteNonQuery() 
            => _cmd.ExecuteNonQuery();

        public IDataReaderWrapper ExecuteReader() 
            => new NpgsqlDataReaderWrapper(_cmd.ExecuteReader());

        public void Dispose() 
            => _cmd.Dispose();
    }
}
