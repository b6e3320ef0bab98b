/*
 * Event result tying an event id to a configuration's readiness scan state.
 */
namespace MelveVia.Grpc.Common.Models.Events;

public class MigrationReadinessEventResult
{
    public string EventId { get; set; }
    public Guid ConfigurationId { get; set; }
    public MigrationReadinessScanState ScanState { get; set; }
}
