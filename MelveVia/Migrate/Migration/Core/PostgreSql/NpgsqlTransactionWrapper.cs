/*
 * Forwards Commit, Rollback and Dispose to an NpgsqlTransaction, such as one from
 * NpgsqlConnectionWrapper.BeginTransaction; the constructor rejects null.
 */
using System;
using Npgsql;

namespace MelveVia.Migrate.Migration.Core.PostgreSql
{
    public class NpgsqlTransactionWrapper : IDbTransactionWrapper
    {
        private readonly NpgsqlTransaction _tx;

        public NpgsqlTransactionWrapper(NpgsqlTransaction tx) 
            => _tx = tx ?? throw new ArgumentNullException(nameof(tx));

        public void Commit() => _tx.Commit();

        public void Rollback() => _tx.Rollback();

        public void Dispose() => _tx.Dispose();
    }
}
