/*
 * Tells the caller whether a newer application version is available.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ApplicationInfoResponse
{
    public bool IsNewVersionAvailable { get; set; }
}
