/*
 * Keeps one stored report per configuration, report type and migration item. Totals and failure
 * totals use an empty migration item id, and individual reports use the item's id. The four public
 * getters funnel into the private Get, while Save upserts on the same three-part key.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ConfigurationReportRepositoryPostgre : RepositoryPostgreBase, IConfigurationReportRepository
{
    public ConfigurationReportRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    /// <summary>
    /// Total reports have no migration item, so Get stores and matches them under an empty item id.
    /// </summary>
    public ConfigurationReportEntry? GetTotalReport(Guid configurationId) => Get(configurationId, ConfigurationReportType.Total, null);

    public ConfigurationReportEntry? GetFailureItemsTotalReport(Guid configurationId) => Get(configurationId, ConfigurationReportType.FailureItems, null);

    public ConfigurationReportEntry? GetIndividualReport(Guid configurationId, string migrationItemId) =>
        Get(configurationId, ConfigurationReportType.Individual, migrationItemId);

    public ConfigurationReportEntry? GetFailureItemsIndividualReport(Guid configurationId, string migrationItemId) =>
        Get(configurationId, ConfigurationReportType.FailureItemsIndividual, migrationItemId);

    /// <summary>
    /// octet_length gives the stored report's size in bytes, and COALESCE turns a null ReportData
    /// into 0. The result is null when no row matches.
    /// </summary>
    public ConfigurationReportSizeEntry? GetReportSize(Guid configurationId, ConfigurationReportType reportType, string? migrationItemId)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ConfigurationReportSizeEntry>(@"
SELECT COALESCE(octet_length(ReportData), 0) AS ReportDataSizeBytes, GeneratedOn FROM ConfigurationReports
WHERE ConfigurationId = @configurationId AND ReportType = @reportType AND MigrationItemId = @migrationItemId",
            new { configurationId, reportType = (int)reportType, migrationItemId = migrationItemId ?? string.Empty });
    }

    /// <summary>
    /// The ON CONFLICT clause needs a unique key over ConfigurationId, ReportType and
    /// MigrationItemId. Saving the same key twice replaces the data and time instead of adding a
    /// row.
    /// </summary>
    public void Save(ConfigurationReportEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        connection.Execute(@"
INSERT INTO ConfigurationReports (ConfigurationId, ReportType, MigrationItemId, ReportData, GeneratedOn)
VALUES (@ConfigurationId, @ReportType, @MigrationItemId, @ReportData, @GeneratedOn)
ON CONFLICT (ConfigurationId, ReportType, MigrationItemId) DO UPDATE SET ReportData = EXCLUDED.ReportData, GeneratedOn = EXCLUDED.GeneratedOn",
            new { entry.ConfigurationId, ReportType = (int)entry.ReportType, MigrationItemId = entry.MigrationItemId ?? string.Empty, entry.ReportData, entry.GeneratedOn });
    }

    /// <summary>
    /// QuerySingleOrDefault returns null when no row matches and throws if the key somehow matches
    /// more than one.
    /// </summary>
    private ConfigurationReportEntry? Get(Guid configurationId, ConfigurationReportType reportType, string? migrationItemId)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ConfigurationReportEntry>(@"
SELECT * FROM ConfigurationReports WHERE ConfigurationId = @configurationId AND ReportType = @reportType AND MigrationItemId = @migrationItemId",
            new { configurationId, reportType = (int)reportType, migrationItemId = migrationItemId ?? string.Empty });
    }
}
