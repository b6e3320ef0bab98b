/*
 * Returns the identifier of a started connection test, defaulting to empty.
 */
namespace MelveVia.Web.API.DTO.Response;

public class StartTestConnectionResponse
{
    public string TestId { get; set; } = string.Empty;
}
