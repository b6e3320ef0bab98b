/*
 * Returns a single hosted domain string, empty rather than null by default.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetHostedDomainResponse
    {
        public string HostedDomain { get; set; } = string.Empty;
    }
}
