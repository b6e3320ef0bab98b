/*
 * Reports a configuration's new scanner state within a project, with an optional source connection
 * id and a domain scan flag.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models;

public class EnvironmentScanStateChangedEvent
{
    public Guid ConfigurationId { get; set; }
    public EnvironmentScannerStatus State { get; set; }

	public Guid ProjectId { get; set; }

	public int? SourceConnectionId { get; set; }

	public bool DomainScanEnvironment { get; set; }
}
