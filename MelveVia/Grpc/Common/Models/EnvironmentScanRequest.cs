/*
 * Asks for an environment scan of one configuration, with the customer, user and scan options.
 */
namespace MelveVia.Grpc.Common.Models;

public class EnvironmentScanRequest
{
    public Guid ConfigurationId { get; set; }
    public string ExportDomainName { get; set; }
    public Guid CustomerId { get; set; }
    public Guid UserId { get; set; }
	public BaseScanEnvironmentOptions Options { get; set; }
}
