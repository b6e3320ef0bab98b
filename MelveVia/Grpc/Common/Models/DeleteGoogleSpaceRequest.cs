/*
 * Request naming the Google spaces to delete within a project.
 */
namespace MelveVia.Grpc.Common.Models;

public class DeleteGoogleSpaceRequest : DomainToolsRequest
{
	public List<string> Ids { get; set; }
}
