/*
 * Minimal disposable command: add named parameters, then run it as a non-query or as a reader.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public interface IDbCommandWrapper : IDisposable
    {
        void AddParameter(string name, object value);
        int ExecuteNonQuery();
        IDataReaderWrapper ExecuteReader();
    }
}
