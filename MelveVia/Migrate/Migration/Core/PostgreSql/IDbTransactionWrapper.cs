/*
 * Minimal disposable transaction that can be committed or rolled back.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public interface IDbTransactionWrapper : IDisposable
    {
        void Commit();
        void Rollback();
    }
}
