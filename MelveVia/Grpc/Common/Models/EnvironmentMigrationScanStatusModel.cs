/*
 * Scan status of a configuration, where either value may be null.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class EnvironmentMigrationScanStatusModel
{
    public Guid? ConfigurationId { get; set; }

    public EnvironmentScannerStatus? Status { get; set; }
}
