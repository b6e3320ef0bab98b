/*
 * Adds no members to ArchiveRequest, giving deletion its own request type.
 */
namespace MelveVia.Web.API.DTO.Request;

public class DeleteArchiveRequest : ArchiveRequest
{
}
