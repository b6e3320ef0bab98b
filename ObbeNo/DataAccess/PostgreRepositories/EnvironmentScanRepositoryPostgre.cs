/*
 * Fetches the stored scan report for one configuration and report type, sending the enum as its
 * int value, or null when none is stored.
 */
using Dapper;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class EnvironmentScanRepositoryPostgre : RepositoryPostgreBase, IEnvironmentScanRepository
{
    public EnvironmentScanRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public EnvironmentScanEntry? GetScanReport(Guid configurationId, EnvironmentScanReportType reportType)
    {
        using var connection = OpenConnection();
        // QuerySingleOrDefault throws if more than one row matches the pair.
        return connection.QuerySingleOrDefault<EnvironmentScanEntry>(
            "SELECT * FROM EnvironmentScans WHERE ConfigurationId = @configurationId AND ReportType = @reportType",
            new { configurationId, reportType = (int)reportType });
    }
}
