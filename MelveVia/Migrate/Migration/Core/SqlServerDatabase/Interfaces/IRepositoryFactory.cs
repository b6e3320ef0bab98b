namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces
{
    /// <summary>
    /// Repository factory to build database repositories.
    /// </summary>
    public interface IRepositoryFactory
    {
        /// <summary>
        /// Builds an auth data repository.
        /// </summary>
        /// <param name="sqlConnectionString">Sql connection string.</param>
        /// <param name="key">Key.</param>
        /// <returns>A new auth data repository.</returns>
        IAuthDataRepository BuildAuthDataRepository(string sqlConnectionString, string key);

        /// <summary>
        /// Builds a total statistics repository.
        /// </summary>
        /// <param name="sqlConnectionString">Sql connection string.</param>
        /// <returns>A new total statistics repository.</returns>
        ITotalStatisticsRepository BuildTotalStatisticsRepository(string sqlConnectionString);
    }
}
