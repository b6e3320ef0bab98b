/*
 * Brings the domain statistics tables up to date by running the shared main-database schema
 * update. When throwOnError is false, a failed update is logged instead of passed on, so the
 * caller carries on.
 */
using NLog;
using ObbeNo.DataAccess.DbManager.Interfaces;

namespace ObbeNo.DataAccess.DbManager.Postgre;

/// <summary>
/// The domain statistics tables are part of the main database's schema.
/// </summary>
public class DomainStatisticsSqlDbManagerPostgre : IDomainStatisticsSqlDbManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(DomainStatisticsSqlDbManagerPostgre));

    private readonly IConnectionFactory _connectionFactory;

    public DomainStatisticsSqlDbManagerPostgre(IConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public void EnsureDbUpToDate(bool force, bool throwOnError)
    {
        try
        {
            // With force set, the script runs even when SchemaVersions already records the current
            // version.
            MainDatabaseSchema.EnsureUpToDate(_connectionFactory, force);
        }
        catch (Exception e) when (!throwOnError)
        {
            Logger.Error(e, "Failed to update the domain statistics schema.");
        }
    }
}
