/*
 * Wraps a list of admin user rows, initialized empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Response;

public class AdminUsersDataTableResponse
{
    public IList<UserAdminDto> Items { get; set; } = new List<UserAdminDto>();
}
