/*
 * Builds the SQL repositories, each with its own new RetryExecuterBase. Nothing is cached, so
 * every call returns a new repository.
 */
namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Repositories;

    /// <inheritdoc/>
    public class RepositoryFactory : IRepositoryFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryFactory"/> class.
        /// </summary>
        public RepositoryFactory()
        {
        }

        /// <inheritdoc/>
        public IAuthDataRepository BuildAuthDataRepository(string sqlConnectionString, string key)
        {
            ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
            // The key must also be non-empty here; the AuthDataRepository constructor on its own
            // rejects only null.
            ThrowIf.Argument.IsEmpty(key, nameof(key));

            return new AuthDataRepository(sqlConnectionString, key, new RetryExecuterBase());
        }

        /// <inheritdoc/>
        public ITotalStatisticsRepository BuildTotalStatisticsRepository(string sqlConnectionString)
        {
            ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));

            return new TotalStatisticsRepository(sqlConnectionString, new RetryExecuterBase());
        }
    }
}
