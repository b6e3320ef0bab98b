/*
 * Event payload with a configuration's new scanner state, its project, an optional source
 * connection and a domain scan flag.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events;

public class EnvironmentScanStateChangedInfo
{
    public Guid ConfigurationId { get; set; }
    public EnvironmentScannerStatus State { get; set; }
    public Guid ProjectId { get; set; }
    public int? SourceConnectionId { get; set; }

    public bool DomainScanEnvironment { get; set; }
}
