/*
 * Ties an event id and a configuration to wrapped PowerShell output.
 */
namespace MelveVia.Grpc.Common.Models.Events;

public class PowerShellEventResult
{
    public string EventId { get; set; }
    public Guid ConfigurationId { get; set; }
    public ActionResult<PowerShellReturnOutput> Output { get; set; }
}
