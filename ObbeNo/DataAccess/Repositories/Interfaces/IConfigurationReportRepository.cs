using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IConfigurationReportRepository
{
    ConfigurationReportEntry? GetTotalReport(Guid configurationId);

    ConfigurationReportEntry? GetFailureItemsTotalReport(Guid configurationId);

    ConfigurationReportEntry? GetIndividualReport(Guid configurationId, string migrationItemId);

    ConfigurationReportEntry? GetFailureItemsIndividualReport(Guid configurationId, string migrationItemId);

    /// <summary>
    /// The size of a report (an item's, when <paramref name="migrationItemId"/> is given); null
    /// when it was not generated.
    /// </summary>
    ConfigurationReportSizeEntry? GetReportSize(Guid configurationId, ConfigurationReportType reportType, string? migrationItemId);

    /// <summary>
    /// Stores the report, replacing the batch's (or the item's) report of its kind.
    /// </summary>
    void Save(ConfigurationReportEntry entry);
}
