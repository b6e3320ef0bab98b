/*
 * Base request that adds a project id to the service request fields.
 */
namespace MelveVia.Grpc.Common.Models;

public class DomainToolsRequest : BaseServiceRequest
{
	public Guid ProjectId { get; set; }
}
