/*
 * Wraps connections in a list that starts empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetConnectionsResponse
    {
        public List<ConnectionDto> Connections { get; set; } = new List<ConnectionDto>();
    }
}
