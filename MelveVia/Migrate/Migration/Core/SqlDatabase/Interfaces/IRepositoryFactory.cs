/*
 * Builds the SQL repositories from a connection string. The auth data repository also takes a key,
 * and the failed-item retry repository a database name.
 */
namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    public interface IRepositoryFactory
    {
        IAuthDataRepository BuildAuthDataRepository(string sqlConnectionString, string key);
        IDomainFailedItemRetryRepository BuildDomainFailedItemRetryRepository(string sqlConnectionString, string databaseName);
        ITotalStatisticsRepository BuildTotalStatisticsRepository(string sqlConnectionString);
        ILinkParserTotalsRepository BuildLinkParserTotalsRepository(string sqlConnectionString);
    }
}
