/*
 * Exposes the members inherited from BaseUserAdminDto under a response type name, adding nothing
 * of its own.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class DetailedUserAdminResponse : BaseUserAdminDto
	{
	}
}
