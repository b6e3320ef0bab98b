/*
 * Minimal disposable data reader: advance rows, read an int column by ordinal, and close.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public interface IDataReaderWrapper : IDisposable
    {
        bool Read();
        int GetInt32(int ordinal);
        void Close();
    }
}
