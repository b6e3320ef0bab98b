using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IEnvironmentScanRepository
{
    /// <summary>
    /// The batch's scan result of the report type; null when the batch was never scanned.
    /// </summary>
    EnvironmentScanEntry? GetScanReport(Guid configurationId, EnvironmentScanReportType reportType);
}
