/*
 * Returns an access token and its lifetime in ExpiresIn.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class HubTokenResponse
    {
        public string AccessToken { get; set; } = string.Empty;

        public int ExpiresIn { get; set; }
    }
}
