/*
 * Returns an installer URL string that defaults to empty, not null.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetInstallerUrlResponse
    {
        public string InstallerUrl { get; set; } = string.Empty;
    }
}
