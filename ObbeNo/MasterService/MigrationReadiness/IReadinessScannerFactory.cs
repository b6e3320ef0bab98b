using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.MasterService.MigrationReadiness;

/// <summary>
/// The readiness scanner of a batch.
/// </summary>
public interface IReadinessScannerFactory
{
    /// <param name="resultsPath">The folder that the scan's result files go to.</param>
    ReadinessScanner Create(Configuration configuration, string resultsPath, CancellationToken token);
}
