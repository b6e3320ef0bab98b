using MelveVia.Grpc.Common.Models;

namespace ObbeNo.MasterService.EnvironmentScan;

/// <summary>
/// Runs a batch's environment scan in the scan process (one at a time).
/// </summary>
public interface IEnvironmentScanService
{
    void Start(EnvironmentScanRequest request);

    void Stop(Guid configurationId);

    EnvironmentMigrationScanStatusModel GetStatus();
}
