/*
 * Stores a configuration's readiness check as one MigrationReadiness row plus its
 * MigrationReadinessTests rows. Insert starts a new check by dropping the old test rows and
 * upserting the main row in one transaction. AddTest then appends test results one by one, Update
 * records the outcome, and GetProgress reads the tests back in Id order. IsOtherRunning tells a
 * caller whether another configuration's check is still pending or in progress.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models.MigrationReadiness;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class MigrationReadinessRepositoryPostgre : RepositoryPostgreBase, IMigrationReadinessRepository
{
    public MigrationReadinessRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public MigrationReadinessEntry? Get(Guid configurationId)
    {
        using var connection = OpenConnection();
        // ConfigurationId is the conflict target of Insert's upsert, so at most one row can match
        // here.
        return connection.QuerySingleOrDefault<MigrationReadinessEntry>(
            "SELECT * FROM MigrationReadiness WHERE ConfigurationId = @configurationId", new { configurationId });
    }

    public IEnumerable<MigrationReadinessTestEntry> GetProgress(Guid configurationId)
    {
        using var connection = OpenConnection();
        return connection.Query<MigrationReadinessTestEntry>(
            "SELECT * FROM MigrationReadinessTests WHERE ConfigurationId = @configurationId ORDER BY Id", new { configurationId }).ToList();
    }

    public void Insert(MigrationReadinessEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        // If a statement throws before Commit, disposing the uncommitted transaction rolls it
        // back, so the old tests and the old row stay as they were.
        using var transaction = connection.BeginTransaction();
        // Old test results are cleared first, so GetProgress shows only the tests of the new
        // check.
        connection.Execute("DELETE FROM MigrationReadinessTests WHERE ConfigurationId = @ConfigurationId", entry, transaction);
        connection.Execute(@"
INSERT INTO MigrationReadiness (ConfigurationId, ImportDomain, Status, IsCompleted, Warnings, ResultsPath, CompletedDate, ConfigurationChangedOn)
VALUES (@ConfigurationId, @ImportDomain, @Status, @IsCompleted, @Warnings, @ResultsPath, @CompletedDate, @ConfigurationChangedOn)
ON CONFLICT (ConfigurationId) DO UPDATE SET ImportDomain = EXCLUDED.ImportDomain, Status = EXCLUDED.Status, IsCompleted = EXCLUDED.IsCompleted,
    Warnings = EXCLUDED.Warnings, ResultsPath = EXCLUDED.ResultsPath, CompletedDate = EXCLUDED.CompletedDate,
    ConfigurationChangedOn = EXCLUDED.ConfigurationChangedOn", entry, transaction);
        transaction.Commit();
    }

    public void Update(MigrationReadinessEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // Leaves ConfigurationChangedOn as Insert set it; if no row exists for the configuration,
        // nothing is written.
        connection.Execute(@"
UPDATE MigrationReadiness SET ImportDomain = @ImportDomain, Status = @Status, IsCompleted = @IsCompleted, Warnings = @Warnings,
    ResultsPath = @ResultsPath, CompletedDate = @CompletedDate WHERE ConfigurationId = @ConfigurationId", entry);
    }

    public void AddTest(MigrationReadinessTestEntry test)
    {
        ArgumentNullException.ThrowIfNull(test);
        using var connection = OpenConnection();
        // The generated Id is written back into the test.
        test.Id = connection.ExecuteScalar<int>(@"
INSERT INTO MigrationReadinessTests (ConfigurationId, ValidatorType, Title, Message, Status)
VALUES (@ConfigurationId, @ValidatorType, @Title, @Message, @Status) RETURNING Id", test);
    }

    public bool IsOtherRunning(Guid configurationId)
    {
        using var connection = OpenConnection();
        // Only other configurations count, and the statuses are sent as int values; for example, a
        // second configuration still Pending makes this true.
        return connection.ExecuteScalar<bool>(@"
SELECT EXISTS (SELECT 1 FROM MigrationReadiness WHERE ConfigurationId <> @configurationId AND Status = ANY(@running))",
            new { configurationId, running = new[] { (int)MigrationReadinessStatus.Pending, (int)MigrationReadinessStatus.InProgress } });
    }
}
