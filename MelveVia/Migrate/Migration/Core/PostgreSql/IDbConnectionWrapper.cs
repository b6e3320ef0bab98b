/*
 * Minimal disposable connection: open, close, create commands from text, and begin transactions at
 * ReadCommitted isolation by default.
 */
using System;
using System.Data;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public interface IDbConnectionWrapper : IDisposable
    {
        void Open();
        void Close();
        IDbTransactionWrapper BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted);
        IDbCommandWrapper CreateCommand(string commandText);
    }
}
