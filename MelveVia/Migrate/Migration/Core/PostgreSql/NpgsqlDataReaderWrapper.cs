/*
 * Exposes only forward row reading and Int32 column access from an NpgsqlDataReader. Read returns
 * false after the last row, and GetInt32 takes a zero-based column ordinal of the current row.
 */
using System;
using Npgsql;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public class NpgsqlDataReaderWrapper : IDataReaderWrapper
    {
        private readonly NpgsqlDataReader _reader;

        public NpgsqlDataReaderWrapper(NpgsqlDataReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public bool Read() => _reader.Read();
        public int GetInt32(int ordinal) => _reader.GetInt32(ordinal);
        public void Close() => _reader.Close();

        public void Dispose() => _reader.Dispose();
    }
}
