/*
 * Builds SQL Server repositories, giving each built repository its own new RetryExecuterBase. The
 * auth-data and total-statistics builders return working repositories. The failed-item retry and
 * link parser totals builders throw NotSupportedException.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    public class RepositoryFactory : IRepositoryFactory
    {
        public RepositoryFactory()
        {
        }

        public IAuthDataRepository BuildAuthDataRepository(string sqlConnectionString, string key)
        {
            ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
            // The connection string is checked here only for null, while the key is checked for
            // empty; the repository constructor adds its own null checks on both.
            ThrowIf.Argument.IsEmpty(key, nameof(key));
            return new AuthDataRepository(sqlConnectionString, key, new RetryExecuterBase());
        }

        public IDomainFailedItemRetryRepository BuildDomainFailedItemRetryRepository(string sqlConnectionString, string databaseName)
        {
            // Throws for every input, whatever the connection string or database name.
            throw new NotSupportedException();
        }

        public ITotalStatisticsRepository BuildTotalStatisticsRepository(string sqlConnectionString)
        {
            ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
            // BaseTextQueryRepository additionally runs its own ThrowIf empty check on the
            // connection string.
            return new TotalStatisticsRepository(sqlConnectionString, new RetryExecuterBase());
        }

        public ILinkParserTotalsRepository BuildLinkParserTotalsRepository(string sqlConnectionString)
        {
            // Link parser totals are kept by the Postgres repositories only; like the failed-item
            // retry repository, this factory does not provide one.
            throw new NotSupportedException();
        }
    }
}
